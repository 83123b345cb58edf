/*
 * Runs a background loop that keeps a field rotator aligned with a target sky angle while an
 * alt-az telescope tracks. The constructor starts the worker thread at once. About every 10 ms
 * while compensation is on, the worker reads the rotator position and solves the parallactic
 * angle, either from the mount's own field-angle commands or from altitude, azimuth and latitude.
 * It then computes the error to TargetPostion and commands a move when that error exceeds half a
 * step. Devices are reached through supplied delegates, with connection and latitude reads
 * throttled by cached timestamps; fields written by the worker are read through the public
 * getters.
 */
using ASCOM.DeviceInterface;
using Jalrobex.Interfaces;
using Jalrobex.Windows;
using System;
using System.Diagnostics;
using System.Threading;

namespace AltAzEngine
{
    static class AstronomyConstants
    {
        public const double SiderealDayInSeconds = 86164.0989;
        public const double EarthRotationRateDegreesPerSecond = 0.004178074216476255;
    }

    /// <summary>
    /// Snapshot of a mount-reported field angle and its rate, stamped at creation so OffsetFA can
    /// extrapolate: angle 10, rate 0.002 deg/s, read 5 s ago gives 10.01. The parameterless form
    /// leaves angle and rate at 0, so OffsetFA is 0.
    /// </summary>
    class PWData
    {
        internal DateTime DataTime { get; private set; }
        internal double FieldAngle { get; private set; }
        internal double Rate { get; private set; }

        internal double OffsetFA
        {
            get
            { 
                return FieldAngle + Rate * (DateTime.Now - DataTime).TotalSeconds;
            }
        }

        internal PWData(double fieldAngle, double rate)
        {
            FieldAngle = fieldAngle;
            Rate = rate;
            DataTime = DateTime.Now;
        }
        internal PWData()
        {
        }
    }
    public class CoreInstance
    {
        /// <summary>
        /// Read lazily on the first derotation pass and reset to 0 whenever the rotator is
        /// unavailable, so it is read again after reconnecting.
        /// </summary>
        private float CachedStepSize = 0.0f;
        private float LastParallacticAngle = 0.0f;
        private float LastError = 0.0f;
        private float LastRotatorAngle = 0.0f;
        private double CachedAltitude = 0.0;
        private double CachedAzimuth = 0.0;
        private double CachedLatitude = 0.0;
        /// <summary>
        /// Invoked on every Telescope and Rotator access, so the current device instance is fetched
        /// each time and may be null.
        /// </summary>
        private readonly Func<IPyxis> GetPyxis;
        private readonly Func<ITelescopeV3> GetTelescope;

        private readonly Thread derotationThread;

        public ITelescopeV3 Telescope { get { return GetTelescope.Invoke(); } }

        public IPyxis Rotator { get { return GetPyxis.Invoke(); } }

        private PWData PWDataCache = new PWData();

        /// <summary>
        /// Holds 400 samples of seconds since the worker started against the error in steps.
        /// </summary>
        public Buffer ErrorBuffer { get; private set; } = new Buffer(400);

        public bool RunParallacticAngleCompensation { get; set; } = true;

        public bool CorrectForSlews { get; set; } = true;

        /// <summary>
        /// Next times the latitude and rotator connection may be re-read; starting at now makes the
        /// first access poll the device.
        /// </summary>
        private DateTime NextLatitudeUpdateTime = DateTime.UtcNow;
        private DateTime NextRotatorUpdateTime = DateTime.UtcNow;

        private bool RotatorConnected;

        public CoreInstance(Func<IPyxis> getPyxis, Func<ITelescopeV3> getTelescope)
        {
            GetPyxis = getPyxis;
            GetTelescope = getTelescope;
            derotationThread = new Thread(DerotationThreadWorker);
            derotationThread.IsBackground = true;
            derotationThread.Start();
        }

        public bool UsePWCalculation { get; set; }

        public string TelescopeProgID { get; set; }

        public bool IsPW4
        {
            get
            {
                if (Telescope != null && TelescopeProgID == "ASCOM.PWI4.Telescope")
                {
                    return true;
                }
                return false;
            }
        }

        public float CorrectedPosition
        {
            get
            {
                // Adding 720 keeps the sum positive before % 360, since the C# remainder keeps the
                // dividend's sign: position 10 and angle -50 give 680 % 360 = 320.
                return (Rotator.Position + ParallacticAngle + 720) % 360;
            }
        }

        public bool IsMoving
        {
            get
            {
                // While derotating, a moving rotator with under 6 steps of error is reported as
                // still, so the worker's small corrections do not show as motion.
                if (RunParallacticAngleCompensation)
                {
                    if (Math.Abs(ErrorInSteps) < 6.0 && Rotator.IsMoving)
                    {
                        return false;
                    }
                    else
                    {
                        return Rotator.IsMoving;
                    }
                }
                else
                {
                    return Rotator.IsMoving;
                }
            }
        }

        public float ParallacticAngle
        {
            get
            {
                if (UsePWCalculation && IsPW4)
                {
                    // Extrapolated live from the cached mount data rather than taken from the last
                    // solved value, with the same sign reversal as the solver.
                    return (float)((ReverseDerotation ? -1.0 : 1.0) * PWDataCache.OffsetFA);
                }
                else
                {
                    return this.LastParallacticAngle;
                }
            }
        }

        public float TargetPostion { get; private set; }

        public float Error
        {
            get
            {
                return LastError;
            }
        }

        public float ErrorInSteps
        {
            get
            {
                // Zero means no step size has been read since the rotator was last available;
                // returning 0 avoids dividing by zero.
                if (CachedStepSize > 0.0)
                {
                    return Error / CachedStepSize;
                }

                return 0.0f;
            }
        }


        public double Latitude
        {
            get
            {
                return CachedLatitude;
            }
        }

        public double Altitude
        {
            get
            {
                return CachedAltitude;
            }
        }

        public double Azimuth
        {
            get
            {
                return CachedAzimuth;
            }
        }

        public float RotatorPosition
        {
            get
            {
                return LastRotatorAngle;
            }
        }

        /// <summary>
        /// While derotation can run, the move is left to the worker, which drives the rotator until
        /// rotator angle plus parallactic angle reaches this target; otherwise the rotator is sent
        /// to the position directly.
        /// </summary>
        public void MoveRotator(float position)
        {
            TargetPostion = position;
            if (RotatorOKToSolvePosition())
            {
                if (!RunParallacticAngleCompensation || !TelescopeOKToSolveAngle())
                {
                    Rotator.MoveAbsolute(position);
                }
            }
        }

        private void DerotationThreadWorker()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (true)
            {
                if (RunParallacticAngleCompensation)
                {
                    try
                    {
                        //---- Get the latest values
                        if (RotatorOKToSolvePosition())
                        {
                            LastRotatorAngle = Rotator.Position;
                        }

                        // Needs both devices connected; the first sample after reconnecting is
                        // logged before the step size is read, so it shows 0 steps.
                        if (AbleToDerotate)
                        {
                            LastParallacticAngle = SolveParallacticAngle();
                            LastError = SolverError();
                            ErrorBuffer.AddValue(sw.ElapsedMilliseconds / 1000.0f, ErrorInSteps);
                            if (CachedStepSize == 0.0)
                            {
                                CachedStepSize = Rotator.StepSize;
                            }
                            // Moves only when the error exceeds half a step and the rotator is
                            // idle, so a move in progress is not re-commanded.
                            if ((Math.Abs(LastError) > (CachedStepSize * 0.5)) && OkToMoveRotator())
                            {
                                if (!CorrectForSlews)
                                {
                                    try
                                    {
                                        // During a slew the target absorbs the error instead:
                                        // target minus error equals rotator plus angle, so the
                                        // next pass sees zero error and the field rotation from
                                        // the slew is kept.
                                        if (Telescope.Slewing)
                                        {
                                            TargetPostion = (TargetPostion - LastError + 720) % 360;
                                        }
                                        else
                                        {
                                            // Rotator angle plus the signed error, wrapped into 0
                                            // to 360.
                                            float newPosition = (LastRotatorAngle + LastError + 720) % 360;
                                            MoveRotatorMonitor(newPosition);
                                        }
                                    }
                                    catch
                                    {
                                        throw;
                                    }
                                }
                                else
                                {
                                    float newPosition = (LastRotatorAngle + LastError + 720) % 360;
                                    MoveRotatorMonitor(newPosition);
                                }
                            }
                        }
                        else if (TelescopeOKToSolveAngle())
                        {
                            this.LastParallacticAngle = SolveParallacticAngle();
                            this.LastError = 0.0f;
                            this.CachedStepSize = 0.0f;
                            this.ErrorBuffer.AddValue(sw.ElapsedMilliseconds / 1000.0f, this.LastError);
                        }
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogMessage(e);
                    }
                }
                // When compensation is off the loop only sleeps.
                Thread.Sleep(10);
            }
        }
        private void MoveRotatorMonitor(float position)
        {
            Rotator.MoveAbsolute(position);
        }

        private float SolveParallacticAngle()
        {
            if (TelescopeOKToSolveAngle())
            {
                // Cached on each solve; RotationRate and the public Altitude and Azimuth getters
                // use these values.
                CachedAltitude = this.Telescope.Altitude;
                CachedAzimuth = this.Telescope.Azimuth;
                CachedLatitude = this.LatitudeGatedAccess;
                double reverseController = 1.0;
                if (ReverseDerotation)
                {
                    reverseController = -1.0;
                }

                if (UsePWCalculation && IsPW4)
                {
                    try
                    {
                        // Both values are negated. The cache is replaced only when the reported
                        // angle changes, so between changes OffsetFA extrapolates with the rate
                        // from when that value was first seen.
                        double fieldAngle = -1 * Convert.ToDouble(this.Telescope.CommandString("mount.field_angle_degs", false));
                        double rate = -1 * Convert.ToDouble(this.Telescope.CommandString("mount.field_angle_rate_degs_per_sec", false));
                        if (PWDataCache.FieldAngle != fieldAngle)
                        {
                            PWDataCache = new PWData(fieldAngle, rate);
                        }
                        return (float)(reverseController * PWDataCache.OffsetFA);
                    }
                    catch (Exception e)
                    {
                        // On any failure of the mount commands the error is logged and the
                        // geometric solution below is used.
                        EventLogger.LogMessage(e);
                    }
                }

                return (float)(reverseController * AltitudeAzimuthLibrary.FindParallacticAngle(CachedLatitude, CachedAzimuth, CachedAltitude));
            }
            return 0.0f;
        }

        public double RotationRate
        {
            get
            {
                if (TelescopeOKToSolveAngle())
                {
                    double reverseController = 1.0;
                    if (ReverseDerotation)
                    {
                        reverseController = -1.0;
                    }
                    if (UsePWCalculation && IsPW4)
                    {
                        // Uses the rate cached by the last solve, not a fresh mount query.
                        return reverseController * PWDataCache.Rate;
                    }
                    return reverseController * AltitudeAzimuthLibrary.RotationRate(CachedLatitude, CachedAzimuth, CachedAltitude);
                }
                return 0.0;
            }
        }

        public bool AbleToDerotate
        {
            get
            {
                return RotatorOKToSolvePosition() && TelescopeOKToSolveAngle() && RunParallacticAngleCompensation;
            }
        }

        private double LatitudeGatedAccess
        {
            get 
            {
                // UTC date and time, so an update scheduled just before midnight or a clock
                // change is still due 500 ms later.
                if (DateTime.UtcNow > NextLatitudeUpdateTime)
                {
                    try
                    {
                        // The next poll time is set before reading, so a failing read is retried
                        // only after 500 ms and the previous latitude is kept.
                        NextLatitudeUpdateTime = DateTime.UtcNow.Add(new TimeSpan(0, 0, 0, 0, 500));
                        CachedLatitude = Telescope.SiteLatitude;
                    }
                    catch
                    {

                    }
                }
                return CachedLatitude;
            }
        }

        private float SolverError()
        {
            if (RotatorOKToSolvePosition() && TelescopeOKToSolveAngle())
            {
                // Wrapped so values above 180 become negative: target 350, rotator 10 and angle 0
                // give 1060 % 360 = 340, returned as -20.
                float error = (TargetPostion - (LastRotatorAngle + LastParallacticAngle) + 720) % 360;
                if (error > 180.0f)
                {
                    return error - 360.0f;
                }
                return error;
            }

            else
            {
                return 0.0f;
            }
        }

        private bool OkToMoveRotator()
        {
            return RotatorReadyToMove() && TelescopeOKToSolveAngle();
        }

        bool TelescopeOKToSolveAngle()
        {
            try
            {
                if (Telescope != null && Telescope.Connected)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                EventLogger.LogMessage(e);
            }
            return false;
        }

        bool RotatorOKToSolvePosition()
        {
            try
            {
                // Connection state comes from the throttled LastRotatorConnected rather than a
                // direct device read.
                if (Rotator != null && LastRotatorConnected)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                EventLogger.LogMessage(e);
            }
            return false;
        }

        bool LastRotatorConnected
        {
            get
            {
                // Polls Connected at most every 250 ms; a failing read counts as disconnected
                // until the next poll.
                if (DateTime.UtcNow > NextRotatorUpdateTime)
                {
                    try
                    {
                        NextRotatorUpdateTime = DateTime.UtcNow.Add(new TimeSpan(0, 0, 0, 0, 250));
                        RotatorConnected = Rotator.Connected;
                    }
                    catch
                    {
                        RotatorConnected = false;
                    }
                }
                return RotatorConnected;
            }
        }

        bool RotatorReadyToMove()
        {
            try
            {
                if (RotatorOKToSolvePosition() && !Rotator.IsMoving)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                EventLogger.LogMessage(e);
            }
            return false;
        }

        public bool ReverseDerotation { get; set; }
    }
}

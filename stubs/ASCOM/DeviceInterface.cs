// Stand-in for the ASCOM platform's device interfaces (ASCOM.DeviceInterface): only the members this suite uses.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface IRotatorV3
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void Dispose();
        void SetupDialog();
        bool CanReverse { get; }
        bool IsMoving { get; }
        float Position { get; }
        bool Reverse { get; set; }
        float StepSize { get; }
        float TargetPosition { get; }
        float MechanicalPosition { get; }
        void Halt();
        void Move(float position);
        void MoveAbsolute(float position);
        void MoveMechanical(float position);
        void Sync(float position);
    }

    /// <summary>
    /// Declares only six members, whereas ASCOM's ITelescopeV3 also has RightAscension, Declination
    /// and the slew methods, among others.
    /// </summary>
    public interface ITelescopeV3
    {
        bool Connected { get; set; }
        double Altitude { get; }
        double Azimuth { get; }
        double SiteLatitude { get; }
        bool Slewing { get; }
        string CommandString(string command, bool raw);
    }
}

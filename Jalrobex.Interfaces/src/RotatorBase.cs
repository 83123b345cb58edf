/*
 * Treats a rotator's reported angle as its mechanical angle plus a software offset, so Sync only
 * changes the offset.
 */
using ASCOM.DeviceInterface;

namespace Jalrobex.Interfaces
{
    public abstract class RotatorBase
    {
        public abstract float Offset { get; set; }
        public float Position => (MechanicalPosition + Offset + 360f) % 360f;

        public abstract float MechanicalPosition { get; }

        public abstract void MoveMechanical(float position);

        public virtual void MoveAbsolute(float position)
        {
            // Adding 36000 keeps the dividend positive for negative differences: position 10 with
            // Offset 30 gives 35980 % 360 = 340.
            MoveMechanical((position - Offset + 360 * 100) % 360);
        }

        public virtual void Sync(float position)
        {
            Offset = position - MechanicalPosition;
        }
    }
}

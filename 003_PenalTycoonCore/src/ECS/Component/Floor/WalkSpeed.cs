/*
 * Component holding one mutable float speed; ToString prints it as "WalkSpeed = value".
 */
namespace PenalTycoon.Core.ECS.Component.Floor
{
    public class WalkSpeed : IComponent
    {
        public float Value { get; set; }

        public WalkSpeed(float walkSpeed)
        {
            Value = walkSpeed;
        }

        public override string ToString() => $"{nameof(WalkSpeed)} = {Value}";
    }
}

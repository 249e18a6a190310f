using System.ComponentModel;
using System.Reflection;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// What the program asks of a card type (<see cref="SubType_t"/>).
    /// </summary>
    public static class SubTypeExtensions
    {
        /// <summary>
        /// The name shown for the type: the <see cref="DescriptionAttribute"/> of its number, else its name.
        /// The program's own names for a number (<c>Condenser</c> for <c>CONDENSER</c>...) share that description.
        /// </summary>
        public static string ToDescription(this SubType_t value)
        {
            foreach (FieldInfo field in typeof(SubType_t).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if ((SubType_t)field.GetValue(null) != value)
                {
                    continue;
                }
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// True for the microscope stages, which carry the condenser or the filter cube (Motion2Card.FindCondensor).
        /// </summary>
        public static bool IsStage(this SubType_t value)
        {
            return value == SubType_t.SLICE_SCOPE || value == SubType_t.SLICE_SCOPE_2 || value == SubType_t.SAURON;
        }

        /// <summary>
        /// True for the micromanipulators, which move along an approach axis (Motion2Card.CanApproach).
        /// </summary>
        public static bool IsManipulator(this SubType_t value)
        {
            return value == SubType_t.PATCHSTAR || value == SubType_t.MICROSTAR || value == SubType_t.IVM_MANIPULATOR ||
                value == SubType_t.PATCHSTAR_EXT || value == SubType_t.IVM_MINI || value == SubType_t.IVM_3000;
        }
    }
}

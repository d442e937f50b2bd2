using System;
using QuaneRen.Globals.Units;

namespace QuaneRen.MP2003.Globals
{
    /// <summary>
    /// Converts stored ints to enums; an undefined value throws <see cref="ArgumentOutOfRangeException"/>.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>Converts LOCALDOC.DOCTYPE.</summary>
        public static DocumentType ToDocumentType(int value)
        {
            return Convert<DocumentType>(value);
        }

        /// <summary>Converts LOCALDOC.DOCSTATUS.</summary>
        public static DocumentStatus ToDocumentStatus(int value)
        {
            return Convert<DocumentStatus>(value);
        }

        /// <summary>Converts TASK.TASKSTATUS.</summary>
        public static TaskStatus ToTaskStatus(int value)
        {
            return Convert<TaskStatus>(value);
        }

        /// <summary>Converts PACKDTYPE.</summary>
        public static Quantity.QuantityTypes ToQuantityTypes(int value)
        {
            return Convert<Quantity.QuantityTypes>(value);
        }

        /// <summary>Converts QUANTMASK.</summary>
        public static Quantity.PartialTypes ToPartialTypes(int value)
        {
            return Convert<Quantity.PartialTypes>(value);
        }

        private static T Convert<T>(int value) where T : struct, Enum
        {
            // An alias value still passes: DocumentStatus 4 is defined as both Closed and
            // Completed.
            if (!Enum.IsDefined(typeof(T), value))
                throw new ArgumentOutOfRangeException(typeof(T).Name, value, null);
            // C# has no direct cast from int to a generic T, so the value is boxed and then
            // unboxed, which gives the enum value for an int-based enum.
            return (T)(object)value;
        }
    }
}

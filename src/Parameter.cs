/*
 * Holds one device setting: a key, a current integer value, a display name and its allowed values.
 * The allowed values are either a list or a min..max range, depending on which constructor built
 * the object. IntValue is the only member that can change after construction.
 */
namespace QuaneRen.Devices
{
    /// <summary>
    /// Параметр устройства: ключ, целое значение и допустимые значения (перечень или диапазон).
    /// </summary>
    public class Parameter
    {
        private int key; //!< Ключ.
        private int intValue; //!< Значение.
        private int[] values; //!< Допустимые значения (null, если задан диапазон).
        private int minValue; //!< Наименьшее значение.
        private int maxValue; //!< Наибольшее значение.
        private string name; //!< Название.

        /// <summary>
        /// In the list form MinValue and MaxValue stay 0, so callers check Values for null first,
        /// as Program does.
        /// </summary>
        public Parameter(int key, int value, int[] values, string name)
        {
            this.key = key;
            this.intValue = value;
            this.values = values;
            this.name = name;
        }

        /// <summary>
        /// In the range form Values stays null, which is how callers tell the two forms apart.
        /// </summary>
        public Parameter(int key, int value, int min, int max, string name)
        {
            this.key = key;
            this.intValue = value;
            this.minValue = min;
            this.maxValue = max;
            this.name = name;
        }

        public int Key
        {
            get
            {
                return key;
            }
        }

        public int IntValue
        {
            set
            {
                intValue = value;
            }
            get
            {
                return intValue;
            }
        }

        public int[] Values
        {
            get
            {
                return values;
            }
        }

        public int MinValue
        {
            get
            {
                return minValue;
            }
        }

        public int MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}

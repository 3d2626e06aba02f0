namespace QuaneRen.Globals.Units
{
    /// <summary>
    /// Количество товара.
    /// </summary>
    public static class Quantity
    {
        /// <summary>
        /// Способ учета количества.
        /// </summary>
        public enum QuantityTypes
        {
            Wieght = 0, //!< Весовой.
            Piece = 1, //!< Штучный.
        }
    }
}

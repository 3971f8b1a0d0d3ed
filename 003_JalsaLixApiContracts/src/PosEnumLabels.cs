/*
 * Fixed lookup tables that pair a display label with an int code for several receipt and output
 * enums. Each table is an array of (Label, Value) tuples listed in ascending Value, with gaps:
 * ReceiptStatus jumps from 17 to 100 and then 255. Finding a label therefore means scanning for
 * the matching Value rather than indexing.
 */
namespace JalsaLix.ApiContracts
{
    public static class PosEnumLabels
    {
        /// <summary>
        /// readonly fixes the array reference only; writing into an entry would change it for every
        /// reader.
        /// </summary>
        public static readonly (string Label, int Value)[] ReceiptStatus = new[]
        {
            ("Pending", 0),
            ("Voided", 16),
            ("Deleted", 17),
            ("Pre Order", 100),
            ("Finished", 255)
        };

        public static readonly (string Label, int Value)[] ReceiptType = new[]
        {
            ("Purchase", 0),
            ("Refund", 1),
            ("Balance Payment", 20),
            ("Balance Adjustment", 21)
        };

        /// <summary>
        /// Kept with the spelling ReceiptOrginType; OrderSnapshot_Api.OriginType_UberEats holds the
        /// same 52 as the entry here.
        /// </summary>
        public static readonly (string Label, int Value)[] ReceiptOrginType = new[]
        {
            ("POS", 0),
            ("Till Direct", 50),
            ("Gloria Food", 51),
            ("Uber Eats", 52),
            ("Mr Yum", 54),
            ("Online Order", 60),
            ("WhatsApp", 70),
            ("MunchBot", 72),
            ("Avo", 91),
            ("Vands", 92),
            ("Resto", 93),
            ("LoyaltyBox", 330),
            ("Como", 340),
            ("Loop", 350)
        };

        public static readonly (string Label, int Value)[] ReceiptOrginStatus = new[]
        {
            ("Not Acknowledged", 0),
            ("Acknowledged", 1)
        };

        public static readonly (string Label, int Value)[] OutStatus = new[]
        {
            ("Pending", 0),
            ("Finished", 255)
        };

        public static readonly (string Label, int Value)[] OutExStatus = new[]
        {
            ("Success", 0),
            ("Error", 255)
        };
    }
}

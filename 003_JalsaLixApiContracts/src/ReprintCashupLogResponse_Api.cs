/*
 * Reprint reply: a code and whether the slip was queued.
 */
namespace JalsaLix.ApiContracts
{
    public class ReprintCashupLogResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        public bool slip_queued { get; set; }
    }
}

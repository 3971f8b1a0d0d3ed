using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// The order op names this POS service knows (OrderOpNames values). A POS that lists
    /// CheckGate answers the tap-time permission check; an older one decides only at confirm.
    /// </summary>
    public class OrderOpsInfo_Api : BaseApiResponse
    {
        public List<string> ops { get; set; }
    }
}

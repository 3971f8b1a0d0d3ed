/*
 * Adds optional ctrlmode and type filters and a basic-only flag to the inherited list request
 * fields.
 */
namespace JalsaLix.ApiContracts
{
    public class MenuListRequest_Api : EntityListRequest_Api
    {
        public int? menu_ctrlmode_filter { get; set; }
        public int? menu_type_filter { get; set; }
        public bool menu_basic_only { get; set; }
    }
}

using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Deletes a security profile after moving its users to move_to_id, in one call, the same
    /// shape as the department and group delete-and-move requests.
    /// </summary>
    public class SecProfileDeleteRequest_Api
    {
        public Guid Id { get; set; }
        public Guid? move_to_id { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// New order of a list: the ids in the order they are to be shown. Each id's display weight
    /// becomes its position in the list.
    /// </summary>
    public class EntityReorderRequest_Api
    {
        public List<Guid> ids { get; set; }
    }
}

/*
 * Groups a list of string object ids under one group id.
 */
using System.Collections.Generic;

namespace wxWebAPI.Models
{
    public class GroupList
    {
        public string GroupID { get; set; }
        public List<string> ObjectList { get; set; }
        /// <summary>
        /// Starts ObjectList empty so callers can Add to it without a null check. The property
        /// stays settable, so it can still be replaced with null.
        /// </summary>
        public GroupList()
        {
            ObjectList = new List<string>();
        }
    }
}

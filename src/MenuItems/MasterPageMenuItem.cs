/*
 * Holds a settable title string and a Type, with no validation.
 */
using System;

namespace TOWNSHIP_APP.MenuItems
{
    public class MasterPageMenuItem
    {
        public string Title
        {
            get; set;
        }
        public Type TargetType
        {
            get; set;
        }
    }
}

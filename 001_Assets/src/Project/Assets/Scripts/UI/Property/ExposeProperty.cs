/*
 * Tags a property with a group name, an index and an extra integer, stored as given in public
 * fields; for example, UIWidget tags its transform properties with group "10_Transform" and
 * indices 0–5.
 */
namespace ZENLANIX.UI {
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExposeProperty : Attribute {
        public string groupName_;
        public int index_;
        public int param_;

        public ExposeProperty(string gName = "", int index = 0, int param = 0) {
            groupName_ = gName;
            index_ = index;
            param_ = param;
        }
    }
}

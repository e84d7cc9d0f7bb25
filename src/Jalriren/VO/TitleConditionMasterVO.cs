/*
 * Serializable master data for one title condition, linked to its title by title_code.
 */
using System;

namespace Jalriren.VO
{
    [Serializable]
    public class TitleConditionMasterVO
    {
        public int code;
        public int title_code;
        public string description;
        public int kind;
        public int kind_code;
        public int kind_amount;
    }
}

/*
 * Serializable master definition of a title: its code, display name, event flag and list of
 * condition masters.
 */
using System.Collections.Generic;
using System;

namespace Jalriren.VO
{
    [Serializable]
    public class TitleMasterVO
    {
        public int code;
        public string name;
        // タイトルの種類(地・天・人)
        public int shikihime_code;
        public bool is_event;
        public List<TitleConditionMasterVO> conditions;
    }
}

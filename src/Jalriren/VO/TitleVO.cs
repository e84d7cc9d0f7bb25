/*
 * Title entry built from server JSON, with its code, status and conditions.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
    public class TitleVO
    {
        public int title_code;
        public int status;
        public List<TitleConditionVO> conditions;
    }
}

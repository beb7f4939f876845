/*
 * Wraps one value of any type in a mutable holder object.
 */
using System;

namespace CalraNor.Common.Bean
{
    public class ParamBean
    {
        public Object value;

        public ParamBean(object value)
        {
            this.value = value;
        }
    }
}

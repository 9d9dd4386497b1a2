/*
 * Plain result holder; Data and OtherData are typed object, so callers cast them on read.
 */
using System;

namespace PaymentLib.MChinaUms
{
    public class PayMessage
    {
        public bool IsSuccess { get; set; }
        public String Msg { get; set; }

        public Object Data { get; set; }

        public Object OtherData { get; set; }
    }
}

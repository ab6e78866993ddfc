/*
 * An exception that carries a string error code next to its message. Both constructors also copy
 * the message into CustomerMessage. ToString puts the code, the message and that detail ahead of
 * the standard exception text.
 */
using System;
using System.Linq;
using System.Text;

namespace VALNOTRA.Ajax.Supplier.AjaxComm
{
    public class AjaxRequestException : Exception
    {
        public string ErrorCode { get; set; }
        public string CustomerMessage { get; set; } 
        
        public AjaxRequestException(string errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
            this.CustomerMessage = message;
        }

        public AjaxRequestException(string errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
            this.CustomerMessage = message;
        }

        public override string ToString()
        {
            StringBuilder exceptionInfo = new StringBuilder();
            exceptionInfo.Append("ErrorCode:").AppendLine(this.ErrorCode);
            exceptionInfo.Append("Message:").AppendLine(this.Message);
            // Both constructors set CustomerMessage to the message, so this line is left out only
            // when the message was null or empty, or the property was cleared later.
            if (!string.IsNullOrEmpty(CustomerMessage))
            {
                exceptionInfo.Append("DetailedMessage:").AppendLine(this.CustomerMessage);
            }
            exceptionInfo.AppendLine(base.ToString());
            return exceptionInfo.ToString();
        }
    }
}

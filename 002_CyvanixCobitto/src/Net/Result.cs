/*
 * Carries one response: the raw stream, an error, the parsed content, and a message string that is
 * turned into a MessageCode when it is set.
 */
using System.IO;


namespace Cyvanix.Cobitto.Net
{
    public class Result<T>
    {
        // response values

        public Stream Source;
        public Error Error;

        public T Content;
        public string SourceAsString
        {
            get
            {
                if(Source == null)
                {
                    return null;
                }
                
                // Rewinds before reading and again afterwards, so the getter can be called
                // repeatedly, but Source must be seekable.
                Source.Position = 0;
                TextReader reader = new StreamReader(Source);
                string content = reader.ReadToEnd();
                Source.Position = 0;

                return content;
            }
        }


        MessageCode code;

        public MessageCode MessageCode { get { return code; } }

        string message;
        /// <summary>
        /// Setting Message is the only place the code is updated, so MessageCode always matches
        /// the last message that was set.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                code = ToCode(value);
            }
        }

        /// <summary>
        /// Matching is exact. "Success" gives Success, and any other text, null included, gives
        /// Unknown.
        /// </summary>
        public static MessageCode ToCode(string message)
        {
            switch (message)
            {
                case "Success":
                {
                    return MessageCode.Success;
                }
                case "The requested Group name already exists.":
                {
                    return MessageCode.GroupNameExists;
                }
                default:
                {
                    return MessageCode.Unknown;
                }
            }
        }
    }

    /// <summary>
    /// Holds an error code and a reference string.
    /// </summary>
    public class Error
    {
        public string Code;
        public string Reference;
    }

}

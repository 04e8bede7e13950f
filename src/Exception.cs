/*
 * Defines library errors that carry a code and a message looked up in embedded resources under the
 * code's name. When no text is found, the name itself becomes the message. Each nested class
 * passes its own code to the base constructor. Some of them then change the message, either by
 * formatting it with a font name or by replacing it with given text or an error-number string.
 */
using System;
using System.Resources;
namespace JalvoRia.PDF {
	public class Exception : System.Exception {
        public enum enum_Code {
            ErrNotTrueTypeFont,
            ErrIncorrectFlateStream,
            ErrIncorrectFontData,
            ErrAlreadyProcess,
            ErrUnrecognizedImageFormat,
        }
        protected enum_Code m_ErrorCode;
        protected string m_Message;
        /// <summary>
        /// Shared by all instances, and resources are found through this exception type.
        /// </summary>
        private static ResourceManager s_Resources = new ResourceManager(typeof(Exception));

        internal Exception(enum_Code code) {
            m_ErrorCode = code;
            m_Message = s_Resources.GetString(code.ToString() ?? "");
            if ( m_Message is null ) m_Message = code.ToString() ?? "";
        }
        public enum_Code ErrorCode {
            get { return m_ErrorCode; }
        }
        public override string Message {
            get { return m_Message; }
        }
        public class ErrNotTrueTypeFont : Exception {
            internal ErrNotTrueTypeFont(string fontName): base(enum_Code.ErrNotTrueTypeFont) {
                // The resource text takes the font name as argument 0. When the message is the
                // fallback code name, it has no placeholder, so the text stays unchanged.
                m_Message = string.Format(m_Message, fontName);
            }
        }
        public class ErrIncorrectFontData : Exception {
            internal ErrIncorrectFontData(): base(enum_Code.ErrIncorrectFontData) {}
        }
        public class ErrAlreadyProcess : Exception {
            internal ErrAlreadyProcess(): base(enum_Code.ErrAlreadyProcess) {}
        }
        public class ErrUnrecognizedImageFormat : Exception {
            internal ErrUnrecognizedImageFormat(): base(enum_Code.ErrUnrecognizedImageFormat) {}
            internal ErrUnrecognizedImageFormat(string errorMsg) : this() { m_Message = errorMsg; }
        }
        public class ErrIncorrectFlateStream : Exception {
            internal ErrIncorrectFlateStream() : base(enum_Code.ErrIncorrectFlateStream){}
            internal ErrIncorrectFlateStream(int errCode) : this() { m_Message = "Error Inflating/Deflating data. Error Code - " + errCode.ToString(); }
        }
    }
}

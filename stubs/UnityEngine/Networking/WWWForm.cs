// Stand-in for UnityEngine.WWWForm: form fields sent as application/x-www-form-urlencoded bytes.
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder m_Fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (m_Fields.Length > 0) m_Fields.Append('&');
            m_Fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(m_Fields.ToString());
    }
}

/*
 * Client for a face comparison web service. Both compare methods end in a form-encoded POST to
 * /face/tool/compare carrying two Base64 images: CompareFile reads and encodes the files, then
 * calls CompareBase64. The string HttpPost overload adds the app_id and app_secret fields to every
 * request and returns the raw response body. CompareBase64 then parses it with SimpleJSON into a
 * result code and a score. ErrorCode turns such codes into messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace DaltaTix
{
    /// <summary>
    /// 人脸比较类
    /// </summary>
    public class CloudEye
    {
        string m_server;
        string m_id;
        string m_secret;
        /// <summary>
        /// Request timeout in milliseconds, passed to WebRequest.Timeout.
        /// </summary>
        int m_timeout;
        /// <summary>
        /// 人脸比较类的构造器
        /// </summary>
        public CloudEye()
        {
            m_server = "203.0.113.10:7000";
            m_id = "YOUR_APP_ID";
            m_secret = "YOUR_APP_SECRET";
            m_timeout = 5000;
        }
        /// <summary>
        /// A face compare client for the service at server ("host:port").
        /// </summary>
        public CloudEye(string server) : this()
        {
            m_server = server;
        }
        /// <summary>
        /// 发送HTTP的Post请求，body为空
        /// </summary>
        /// <param name="path">请求的路径</param>
        /// <param name="body"> Post请求的Body</param>
        /// <returns></returns>
        private string HttpPost(string path, string body)
        {
            byte[] data;
            // The path is added straight after the host and port, so it must begin with "/".
            string url = string.Format("http://{0}{1}", m_server, path);
            string rs;
            //创建HttpWebRequest对象
            WebRequest request = WebRequest.Create(url);
            //添加认证信息
            rs = string.Format("app_id={0}&app_secret={1}", m_id, m_secret);
            // An empty body still sends a request, with only the two credential fields in it.
            if (!string.IsNullOrEmpty(body))
            {
                // Credentials are not URL-encoded here, unlike the dictionary fields.
                rs = rs + "&" + body;
            }
            data = Encoding.UTF8.GetBytes(rs);
            rs = null;
            //设置请求方法，并获取发送数据缓存流
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count, not the character count, so it matches what
            // is written to the stream.
            request.ContentLength = data.Length;
            request.Timeout = m_timeout;
            using (Stream stream = request.GetRequestStream())
            {
                //发送数据
                stream.Write(data, 0, data.Length);
            }
            //获取服务器应答信息
            using (WebResponse resp = request.GetResponse())
            {
                using (Stream stream = resp.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        //读取服务器应答的json数据
                        rs = sr.ReadToEnd();
                    }
                }
            }
            return rs;
        }
        /// <summary>
        /// 发送HTTP的POST请求
        /// </summary>
        /// <param name="path">请求的路径</param>
        /// <param name="body"> Post请求的Body</param>
        /// <returns></returns>
        private string HttpPost(string path, Dictionary<string, string> body)
        {
            string sb = string.Empty;
            // Pairs are joined with "&" and both key and value are escaped. For example, a value
            // "a+b" becomes "a%2Bb".
            foreach (KeyValuePair<string, string> kvp in body)
            {
                if (!string.IsNullOrEmpty(sb)) sb += "&";
                sb += string.Format("{0}={1}", UrlEncode(kvp.Key), UrlEncode(kvp.Value));
            }
            return HttpPost(path, sb);
        }
        private string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            int maxLength = 4096;
            // EscapeDataString rejects very long strings on this framework, so the input is
            // escaped in 4096-character pieces. For example, length 10000 gives k=2 and pieces of
            // 4096, 4096 and 1808 characters.
            for (int k = str.Length / maxLength, i = 0; i <= k; i++)
            {
                if (i < k)
                {
                    sb.Append(System.Uri.EscapeDataString(str.Substring(maxLength * i, maxLength)));
                }
                else
                {
                    // When the length is an exact multiple of 4096, this last piece is empty and
                    // adds nothing.
                    sb.Append(System.Uri.EscapeDataString(str.Substring(maxLength * i)));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 解析错误代码
        /// </summary>
        public string ErrorCode(int err)
        {
            // Codes not listed here fall through to a generic unknown-error message.
            switch (err)
            {
                case 0x1000:
                    return "权限错误";
                case 0x1001:
                    return "参数不完整";
                case 0x1002:
                    return "系统忙";
                case 0x1003:
                    return "网络异常";
                case 0x1004:
                    return "操作不支持";
                case 0x1005:
                    return "参数错误";
                case 0x2102:
                    return "函数返回值缓冲区太小";
                case 0x2106:
                    return "处理中发生异常";
                case 0x2110:
                    return "没有检测到人脸";
                case 0x2111:
                    return "检测到多个人脸";
                case 0x2112:
                    return "人脸太小";
                case 0x2113:
                    return "人脸太大";
                case 0x2120:
                    return "人脸太亮";
                case 0x2121:
                    return "人脸太暗";
                case 0x2122:
                    return "人脸图片模糊";
                case 0x2123:
                    return "带眼镜";
                case 0x2130:
                    return "图片质量差";
                case 0x2131:
                    return "图片数据错误";
                case 0x2132:
                    return "图片太大";
                case 0x2133:
                    return "图片太小";
                case 0x2134:
                    return "图片缓冲区太小";
                case 0x2140:
                    return "获取关键点错误";
                case 0x2141:
                    return "提取特征错误";
                case 0x2142:
                    return "特征数据错误";
                case 0x2143:
                    return "特征长度错误";
                case 0x2144:
                    return "1:N 识别错误";
                case 0x2145:
                    return "1:1 比对错误";
                case 0x3001:
                    return "添加人脸错误";
                case 0x3002:
                    return "编辑人脸错误";
                case 0x3003:
                    return "删除人脸错误";
                case 0x3004:
                    return "人脸不存在";
                case 0x3005:
                    return "查询人脸错误";
                case 0x3006:
                    return "人脸已经存在";
                case 0x3040:
                    return "添加组错误";
                case 0x3041:
                    return "编辑组错误";
                case 0x3042:
                    return "删除组错误";
                case 0x3043:
                    return "人员已经在组中";
                case 0x3044:
                    return "组未建模";
                case 0x3045:
                    return "组不存在";
                case 0x3046:
                    return "组中不存在人员";
                case 0x3047:
                    return "查询组错误";
                case 0x3048:
                    return "组已经存在";
                case 0x3049:
                    return "组数到达上限";
                default:
                    return "未知的错误";
            }
        }
        /// <summary>
        /// 对比人脸图片的Base64编码字符串
        /// </summary>
        /// <param name="str1">图片1的base64编码</param>
        /// <param name="str2">图片2的base64编码</param>
        /// <param name="score"> 匹配度</param>
        /// <returns></returns>
        public int CompareBase64(string str1, string str2, out float score)
        {
            int res;
            // The Base64 strings can be large, so they go through the chunked UrlEncode in the
            // dictionary overload.
            string rs = HttpPost("/face/tool/compare", new Dictionary<string, string>() { { "imgA", str1 }, { "imgB", str2 } });
            SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(rs);
            // The service's result code is returned unchanged, and ErrorCode can turn it into
            // text.
            res = node["result"].AsInt;
            score = node["score"].AsFloat;
            return res;
        }
        /// <summary>
        /// 对比两个人脸文件
        /// </summary>
        /// <param name="file1">图片1的文件</param>
        /// <param name="file2"> 图片2的文件</param>
        /// <param name="score"> 匹配度</param>
        /// <returns></returns>
        public int CompareFile(string file1, string file2, out float score)
        {
            string str1, str2;
            // Each file is read whole into memory and Base64 encoded. Encoding makes it about a
            // third larger before URL escaping.
            str1 = Convert.ToBase64String(File.ReadAllBytes(file1));
            str2 = Convert.ToBase64String(File.ReadAllBytes(file2));
            return CompareBase64(str1, str2, out score);
        }
    }
}

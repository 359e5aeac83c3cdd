using System.Collections.Generic;

using Newtonsoft.Json;

using DormeLix.Presenter.Geometry;

namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// Result of analysing one frame block; when Result is Fail, ErrorMsg holds the reason and the
    /// other fields may be unset.
    /// </summary>
    public class FrameAnalysisData
    {
        public AnalysisResult Result { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// CAD图纸名称, 不包含路径
        /// </summary>
        public string DwgName { get; set; }
        /// <summary>
        /// CAD版本
        /// </summary>
        public string ACADVer { get; set; }
        /// <summary>
        /// CAD图纸MD5值
        /// </summary>
        public string MD5 { get; set; }
        /// <summary>
        /// 图框名称, 如 A3 + 1/2
        /// </summary>
        public string FrameName { get; set; }
        /// <summary>
        /// 图框中所有线, 使用线徽集文字描述绘制的必须忽略掉, 因为坐标已经变换
        /// 线徽集文字用于服务器的打印
        /// </summary>
        public List<Line3D> Lines { get; set; }
        /// <summary>
        /// 图框中所有文字, 用于云客户端服务器比较分析
        /// </summary>
        public List<TextData> Texts { get; set; }
        /// <summary>
        /// 图框中块包含的属性, 使用线徽集文字绘制的属性必须计算在内
        /// </summary>
        public List<AttributeData> Attributes { get; set; }

        public enum AnalysisResult
        {
            Success,
            Fail
        }
    }

    public class TextData
    {
        /// <summary>
        /// The short JSON names "T" and "P" keep the serialized list of texts small; renaming them
        /// changes the wire format.
        /// </summary>
        [JsonProperty("T")]
        public string Text { get; set; }
        [JsonProperty("P")]
        public Point3D Position { get; set; }
        // 文字范围的宽和高, 不上传
        [JsonIgnore]
        public double Width { get; set; }
        [JsonIgnore]
        public double Height { get; set; }
    }

    public class AttributeData
    {
        /// <summary>
        /// 属性标记, 如 "图名"
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 属性标记对应的值
        /// </summary>
        public string Text { get; set; }
    }
}

//此文件的作用是把常量统一写在这里，以便在本插件范围内查看自定义的步骤名
namespace TUPTakenCore
{
	/// <summary>
	/// Step names and panel command IDs. The panel receives these strings through UpdatePanel, so
	/// changing a value changes what the display widget gets.
	/// </summary>
	public class CoreActivityDefine
    {
        public const string ViewImage = "Step_ViewImage"; // 显示已有图像并调节参数
        public const string UpdateImage = "Update_Image";
        public const string AddRoiImage = "AddRoi_Image";
        public const string CalculateWork = "Calcute_ThyroidUptake";

	}
}

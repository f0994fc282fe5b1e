using System.Windows.Forms;

// .NET Framework 4.8 版の ApplicationConfiguration: 新しい .NET が生成するものの代わり
static class ApplicationConfiguration
{
	public static void Initialize()
	{
		Application.EnableVisualStyles();
	}
}

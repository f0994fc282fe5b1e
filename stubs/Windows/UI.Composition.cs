// Stand-in for Windows.UI.Composition.Compositor, which exists only on Windows: an empty class.
namespace Windows.UI.Composition
{
	public class Compositor
	{
	}
}

// Stand-in for Xceed.Wpf.Toolkit, which no registry here serves: the installer only reads this assembly's name.
namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid { }
}

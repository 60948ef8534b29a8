// Stand-in for Ookii.Dialogs.Wpf, which no registry here serves: the installer only reads this assembly's name.
namespace Ookii.Dialogs.Wpf
{
    public class CredentialDialog { }
}

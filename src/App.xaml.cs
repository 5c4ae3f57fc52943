using System.Windows;

namespace SolteLor;

public partial class App : System.Windows.Application
{
}

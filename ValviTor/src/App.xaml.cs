using System.Windows;

namespace ValviTor
{
    /// <summary>
    /// Interaction logic for App.xaml: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}

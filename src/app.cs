using System.Windows;

namespace SmartFlash {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {
    }
}

using System.Windows;

namespace Clear_TC_Data
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }


}

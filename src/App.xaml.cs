using Servo_Configuration_Utility.Properties;
using System.Windows;

namespace Servo_Configuration_Utility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

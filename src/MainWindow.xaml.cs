/*
 * Configures a servo over a serial port with fixed 20-byte frames that start with 0x55 and end
 * with 0xAA, and keeps one ServoConfig shared by the sliders, the device and JSON files. Loading
 * lists the ports, puts the window in the disconnected state and shows the defaults. Connecting
 * opens the selected port, enables the controls and reads the device at once. Reading and writing
 * each send one frame, drop the acknowledgement frame, then take the reply frame. updateFromUI and
 * updateToUI move values between servo_config and the sliders, and slider_evt_listening keeps
 * textbox and slider syncing from looping.
 */
using Microsoft.Win32;
using Servo_Configuration_Utility.Properties;
using System;
using System.IO;
using System.IO.Ports;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Servo_Configuration_Utility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every field is a uint, but the frame carries kp, ki, the angle limits, deadband and
        /// integration_time as single bytes, the others as 16-bit little-endian pairs and the three
        /// switches as bits. The property names are also the JSON keys.
        /// </summary>
        public class ServoConfig
        {
            public uint output_power { get; set; }
            public uint deadband { get; set; }
            public uint pwm_min_pulse_width { get; set; }
            public uint pwm_max_pulse_width { get; set; }
            public uint pwm_neutral_pulse_width { get; set; }
            public uint lower_angle_limit { get; set; }
            public uint upper_angle_limit { get; set; }
            public uint kp { get; set; }
            public uint ki { get; set; }
            public uint kd { get; set; }
            public uint integration_time { get; set; }
            public uint inverted { get; set; }
            public uint stall_protection { get; set; }
            public uint loss_of_signal_protection { get; set; }
        }

        public static RoutedCommand saveConfigMenuCmd = new RoutedCommand();
        public static RoutedCommand openConfigMenuCmd = new RoutedCommand();
        public static RoutedCommand exitProgram = new RoutedCommand();

        /// <summary>
        /// Set only after Open succeeds and cleared by disconnectSerialDevice; the menu read and
        /// write handlers check it.
        /// </summary>
        bool connected = false;
        /// <summary>
        /// Cleared while a textbox's Enter key sets its slider, so the slider handler does not
        /// rewrite the text being committed.
        /// </summary>
        bool slider_evt_listening = true;

        /// <summary>
        /// These defaults reach the sliders through updateToUI when the window loads; output_power
        /// 200 shows as 200 / 3.99 ≈ 50.1 on the slider.
        /// </summary>
        ServoConfig servo_config = new ServoConfig
        {
            output_power = 200,
            deadband = 0,
            pwm_min_pulse_width = 450,
            pwm_max_pulse_width = 2550,
            pwm_neutral_pulse_width = 1500,
            lower_angle_limit = 0,
            upper_angle_limit = 0,
            kp = 0,
            ki = 0,
            kd = 0,
            integration_time = 0,
            inverted = 0,
            stall_protection = 0,
            loss_of_signal_protection = 0
        };

        /// <summary>
        /// Null until the first connect attempt. After a disconnect it is closed and disposed but
        /// still referenced, and a failed Open leaves it pointing at the unopened port.
        /// </summary>
        SerialPort device = null;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// disconnectSerialDevice runs even with nothing open, because it also puts every config
        /// control into the disabled state.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /* Perform first scan for all serial devices */
            enumerateSerialDevices();

            disconnectSerialDevice();

            updateToUI();
        }

        /// <summary>
        /// Writes one line: a bracketed timestamp, then each part followed by a space, so
        /// log("[INFO]:", "x") adds "[INFO]: x " after the stamp.
        /// </summary>
        private void log(params string[] message)
        {
            // Returns without output when the textbox is not available yet.
            if(log_textbox == null) return;

            log_textbox.Text += DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ");

            foreach (string str in message)
            {
                log_textbox.Text += str;
                log_textbox.Text += " ";
            }
            log_textbox.Text += "\n";
            log_textbox.ScrollToEnd();
        }

        /// <summary>
        /// Clearing the list drops the current selection; the first port found is then selected
        /// again.
        /// </summary>
        private void enumerateSerialDevices()
        {
            serial_device_list.Items.Clear();

            log("[INFO]:", Properties.Resources.Enumerating_serial_devices___);
            var ports = SerialPort.GetPortNames();

            foreach (string p in ports)
            {
                serial_device_list.Items.Add(p);
            }

            /* Automatically select the first serial device */
            if (ports.Length > 0)
            {
                serial_device_list.SelectedIndex = 0;
            }

            log("[INFO]:", Properties.Resources.Finished__Detected, ports.Length.ToString(), Properties.Resources.device_s__);
        }

        /// <summary>
        /// Closes and disposes the port, logs it, then disables every config control and both
        /// device buttons and sets the indicator grey and the button label back to Connect.
        /// </summary>
        private void disconnectSerialDevice()
        {
            if(device != null)
            {
                device.Close();
                device.Dispose();
                if(device.PortName != null)
                    log("[INFO]:", Properties.Resources.Disconnected_from_device_, device.PortName);
                else
                    log("[INFO]: Disconnected from device.");
            }

            connected = false;

            config_output_power_textbox.IsEnabled = false;
            config_output_power_slider.IsEnabled = false;

            config_deadband_textbox.IsEnabled = false;
            config_deadband_slider.IsEnabled = false;

            config_pwm_min_pulse_width_textbox.IsEnabled = false;
            config_pwm_min_pulse_width_slider.IsEnabled = false;

            config_pwm_max_pulse_width_textbox.IsEnabled = false;
            config_pwm_max_pulse_width_slider.IsEnabled = false;

            config_pwm_neutral_pulse_width_textbox.IsEnabled = false;
            config_pwm_neutral_pulse_width_slider.IsEnabled = false;

            config_lower_angle_limit_textbox.IsEnabled = false;
            config_lower_angle_limit_slider.IsEnabled = false;

            config_kp_textbox.IsEnabled = false;
            config_kp_slider.IsEnabled = false;

            config_ki_textbox.IsEnabled = false;
            config_ki_slider.IsEnabled = false;

            config_kd_textbox.IsEnabled = false;
            config_kd_slider.IsEnabled = false;

            config_integration_time_textbox.IsEnabled = false;
            config_integration_time_slider.IsEnabled = false;

            config_inverted_sw.IsEnabled = false;
            config_stall_protection_sw.IsEnabled = false;
            config_loss_of_signal_protection_sw.IsEnabled = false;

            read_config_btn.IsEnabled = false;
            write_config_btn.IsEnabled = false;

            is_connected_light.Fill = new SolidColorBrush(Color.FromRgb(68, 68, 68));
            connect_serial_btn.Content = Properties.Resources.Connect;
        }

        /// <summary>
        /// Returns with nothing changed if no port is selected. The port runs at 115200 baud, 8
        /// data bits, no parity, two stop bits and no handshake, with 1000 ms read and write
        /// timeouts.
        /// </summary>
        private void connectSerialDevice()
        {
            if (serial_device_list.SelectedItem == null)
            {
                log("[INFO]:", Properties.Resources.No_serial_device_selected_);
                return;
            }

            device = new SerialPort()
            {
                PortName = (string)serial_device_list.SelectedItem,
                ReadTimeout = 1000,
                WriteTimeout = 1000,
                BaudRate = 115200,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.Two,
                Handshake = Handshake.None
            };

            // On failure the error is logged and the controls stay disabled with connected still
            // false.
            try
            {
                device.Open();
            }
            catch (Exception e)
            {
                log("[ERROR]:", e.ToString());
                return;
            }


            connected = true;

            config_output_power_textbox.IsEnabled = true;
            config_output_power_slider.IsEnabled = true;

            config_deadband_textbox.IsEnabled = true;
            config_deadband_slider.IsEnabled = true;

            config_pwm_min_pulse_width_textbox.IsEnabled = true;
            config_pwm_min_pulse_width_slider.IsEnabled = true;

            config_pwm_max_pulse_width_textbox.IsEnabled = true;
            config_pwm_max_pulse_width_slider.IsEnabled = true;

            config_pwm_neutral_pulse_width_textbox.IsEnabled = true;
            config_pwm_neutral_pulse_width_slider.IsEnabled = true;

            config_lower_angle_limit_textbox.IsEnabled = true;
            config_lower_angle_limit_slider.IsEnabled = true;

            config_kp_textbox.IsEnabled = true;
            config_kp_slider.IsEnabled = true;

            config_ki_textbox.IsEnabled = true;
            config_ki_slider.IsEnabled = true;

            config_kd_textbox.IsEnabled = true;
            config_kd_slider.IsEnabled = true;

            config_integration_time_textbox.IsEnabled = true;
            config_integration_time_slider.IsEnabled = true;

            config_inverted_sw.IsEnabled = true;
            config_stall_protection_sw.IsEnabled = true;
            config_loss_of_signal_protection_sw.IsEnabled = true;

            read_config_btn.IsEnabled = true;
            write_config_btn.IsEnabled = true;

            is_connected_light.Fill = Brushes.LimeGreen;
            connect_serial_btn.Content = Properties.Resources.Disconnect;

            log("[INFO]:", Properties.Resources.Connected_to_device_, device.PortName);

            // Reads right after connecting, so the sliders show the device's values rather than
            // the defaults.
            readConfiguration();
        }

        /// <summary>
        /// connected decides whether the connect button closes or opens the port.
        /// </summary>
        private void connectOrDisconnectSerialDevice()
        {
            if (connected)
            {
                disconnectSerialDevice();
                return;
            }

            connectSerialDevice();
        }

        /// <summary>
        /// Sends the whole buffer; exceptions from the port, or from a null device, reach the
        /// callers, which catch them.
        /// </summary>
        private void writeToDevice(byte[] buffer)
        {
            device.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Collects one 20-byte frame: it must start with 0x55 and end with 0xAA in byte 19, so a
        /// data byte of 0xAA does not end it early. It returns null on a read timeout (ReadTimeout
        /// is 1000 ms), on a wrong first byte, or when byte 19 is not 0xAA.
        /// </summary>
        private byte[] readFromDevice()
        {
            if (device == null)
                return null;

            byte[] buffer = new byte[20];
            byte val = 0;
            int cursor = 0;

            /* Read the 20 bytes of a frame into the buffer; the last one must be the end byte (0xAA) */
            while (cursor < 20)
            {
                // SerialPort.ReadByte returns -1 at end of stream; such a result is not stored and
                // does not advance the cursor, so the loop reads again.
                int next_byte = -1;

                try
                {
                    next_byte = device.ReadByte();
                }
                catch (TimeoutException)
                {
                    return null;
                }

                if(next_byte != -1)
                {
                    val = (byte)next_byte;

                    if (cursor == 0 && val != 0x55) /* Check reading format */
                        return null;

                    buffer[cursor] = val;

                    cursor++;
                }
                
            }

            // val holds the last byte stored, byte 19.
            return val == 0xAA ? buffer : null;
        }

        /// <summary>
        /// Asks for the configuration with an empty request frame: 0x55, eighteen zero bytes, 0xAA.
        /// </summary>
        private void readConfiguration()
        {
            byte[] buffer = new byte[20];
            buffer[0] = 0x55;
            buffer[19] = 0xAA;

            try
            {
                writeToDevice(buffer);

                // A null from either read, or a failed write or read, sends this method to the
                // error branch below.
                readFromDevice();   /* Skip the ack back */

                // buffer is replaced by the reply frame, or null.
                buffer = readFromDevice();
            }
            catch (Exception e)
            {
                log("[ERROR]:", e.ToString());
                buffer = null;
            }
            

            if (buffer != null)
            {
                // Decodes the reply. 16-bit values are little-endian: bytes 9 = 0xC2 and 10 = 0x01
                // give 0x01C2 = 450. The checksum in byte 18 is not checked.
                servo_config.kp = buffer[1];
                servo_config.ki = buffer[2];
                // Bit 0 of byte 3 is stored with opposite sense: bit 0 set gives inverted 0. Bit 2
                // is loss-of-signal and bit 4 is stall protection.
                servo_config.inverted = 1 - (uint)((buffer[3] >> 0) & 1);
                servo_config.stall_protection = (uint)((buffer[3] >> 4) & 1);
                servo_config.loss_of_signal_protection = (uint)((buffer[3] >> 2) & 1);
                servo_config.upper_angle_limit = buffer[4];
                servo_config.deadband = buffer[5];
                servo_config.integration_time = buffer[6];
                servo_config.kd = (uint)(buffer[8] << 8 | buffer[7]);
                servo_config.pwm_min_pulse_width = (uint)(buffer[10] << 8 | buffer[9]);
                servo_config.pwm_max_pulse_width = (uint)(buffer[12] << 8 | buffer[11]);
                servo_config.output_power = (uint)(buffer[14] << 8 | buffer[13]);
                servo_config.lower_angle_limit = buffer[15];
                servo_config.pwm_neutral_pulse_width = (uint)(buffer[17] << 8 | buffer[16]);

                updateToUI();
                log("[INFO]:", Properties.Resources.Finished_reading_from_device_);
            }
            else
            {
                // Any failed exchange, whether a timeout, bad framing or an exception, ends with
                // this same message.
                log("[ERROR]:", Properties.Resources.This_servo_is_not_supported_yet_);
            }
        }

        /// <summary>
        /// Builds the 20-byte write frame from the current slider values, appends a checksum, sends
        /// it and expects an acknowledgement followed by a reply frame.
        /// </summary>
        private void writeConfiguration()
        {
            byte[] buffer = new byte[20];

            // Refreshes servo_config from the sliders first, so the frame carries what is on
            // screen.
            updateFromUI();

            buffer[0] = 0x55;
            // The byte casts keep only the low 8 bits: a kp of 300 is sent as 44.
            buffer[1] = (byte)servo_config.kp;
            buffer[2] = (byte)servo_config.ki;
            // Bit 1 is always set on write and ignored on read. For example, stall 1,
            // loss-of-signal 0 and inverted 0 give 0x10 | 0x02 | 0x01 = 0x13.
            buffer[3] = (byte)((servo_config.stall_protection << 4) |
                                (servo_config.loss_of_signal_protection << 2) |
                                0x02 | (1 - servo_config.inverted));
            buffer[4] = (byte)servo_config.upper_angle_limit;
            buffer[5] = (byte)servo_config.deadband;
            buffer[6] = (byte)servo_config.integration_time;
            buffer[7] = (byte)(servo_config.kd & 0xFF);
            buffer[8] = (byte)(servo_config.kd >> 8);
            buffer[9] = (byte)(servo_config.pwm_min_pulse_width & 0xFF);
            buffer[10] = (byte)(servo_config.pwm_min_pulse_width >> 8);
            buffer[11] = (byte)(servo_config.pwm_max_pulse_width & 0xFF);
            buffer[12] = (byte)(servo_config.pwm_max_pulse_width >> 8);
            buffer[13] = (byte)(servo_config.output_power & 0xFF);
            buffer[14] = (byte)(servo_config.output_power >> 8);
            buffer[15] = (byte)servo_config.lower_angle_limit;
            buffer[16] = (byte)(servo_config.pwm_neutral_pulse_width & 0xFF);
            buffer[17] = (byte)(servo_config.pwm_neutral_pulse_width >> 8);

            // Sums bytes 1 to 17 in a byte, which wraps in C#'s default unchecked context: a total
            // of 0x1F3 is stored as 0xF3.
            byte checksum = 0;
            for (int i = 1; i < 18; i++)
            {
                checksum += buffer[i];
            }

            buffer[18] = checksum;
            buffer[19] = 0xAA;

            try
            {
                writeToDevice(buffer);


                readFromDevice();   /* Skip the ack back */

                buffer = readFromDevice();
            }
            catch (Exception e)
            {
                log("[ERROR]:", e.ToString());
                buffer = null;
            }

            // readFromDevice has already checked the reply's framing bytes; its checksum byte is
            // not checked.
            if (buffer == null)
            {
                log("[ERROR]:", Properties.Resources.This_servo_is_not_supported_yet_);
            }
            else
            {
                log("[INFO]:", Properties.Resources.Finished_writing_to_device_);
            }


        }

        /// <summary>
        /// Moves slider values into servo_config. Fractional values are truncated by the uint
        /// casts.
        /// </summary>
        private void updateFromUI()
        {
            // Rescales the power slider: 50 becomes 50 × 3.99 = 199.5, stored as 199.
            servo_config.output_power = (uint)(config_output_power_slider.Value * 3.99);
            servo_config.deadband = (uint)config_deadband_slider.Value;
            servo_config.pwm_min_pulse_width = (uint)config_pwm_min_pulse_width_slider.Value;
            servo_config.pwm_max_pulse_width = (uint)config_pwm_max_pulse_width_slider.Value;
            servo_config.pwm_neutral_pulse_width = (uint)config_pwm_neutral_pulse_width_slider.Value;
            servo_config.lower_angle_limit = (uint)config_lower_angle_limit_slider.Value;
            servo_config.upper_angle_limit = (uint)config_lower_angle_limit_slider.Value;
            servo_config.kp = (uint)config_kp_slider.Value;
            servo_config.ki = (uint)config_ki_slider.Value;
            servo_config.kd = (uint)config_kd_slider.Value;
            // The integration slider holds three times the device value: 10 becomes 3.33, stored
            // as 3.
            servo_config.integration_time = (uint)(config_integration_time_slider.Value / 3);
            // A switch whose IsChecked is null counts as off.
            servo_config.inverted = (uint)(config_inverted_sw.IsChecked == true ? 1 : 0);
            servo_config.stall_protection = (uint)(config_stall_protection_sw.IsChecked == true ? 1 : 0);
            servo_config.loss_of_signal_protection = (uint)(config_loss_of_signal_protection_sw.IsChecked == true ? 1 : 0);
        }

        /// <summary>
        /// Inverse of updateFromUI, but not exact: stored power 199 shows as 199 / 3.99 ≈ 49.87,
        /// and integration 3 shows as 9.
        /// </summary>
        private void updateToUI()
        {
            config_output_power_slider.Value = servo_config.output_power / 3.99;
            config_deadband_slider.Value = servo_config.deadband;
            config_pwm_min_pulse_width_slider.Value = servo_config.pwm_min_pulse_width;
            config_pwm_max_pulse_width_slider.Value = servo_config.pwm_max_pulse_width;
            config_pwm_neutral_pulse_width_slider.Value = servo_config.pwm_neutral_pulse_width;
            config_lower_angle_limit_slider.Value = servo_config.lower_angle_limit;
            config_kp_slider.Value = servo_config.kp;
            config_ki_slider.Value = servo_config.ki;
            config_kd_slider.Value = servo_config.kd;
            config_integration_time_slider.Value = servo_config.integration_time * 3;
            config_inverted_sw.IsChecked = servo_config.inverted == 1;
            config_stall_protection_sw.IsChecked = servo_config.stall_protection == 1;
            config_loss_of_signal_protection_sw.IsChecked = servo_config.loss_of_signal_protection == 1;
        }

        private void refresh_device_btn_Click(object sender, RoutedEventArgs e)
        {
            enumerateSerialDevices();
        }

        private void connect_serial_btn_Click(object sender, RoutedEventArgs e)
        {
            connectOrDisconnectSerialDevice();
        }

        /// <summary>
        /// Any change of selected port drops the open connection, so the open port never differs
        /// from the one shown.
        /// </summary>
        private void serial_device_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            disconnectSerialDevice();
        }

        private void read_config_btn_Click(object sender, RoutedEventArgs e)
        {
            readConfiguration();
        }

        private void write_config_btn_Click(object sender, RoutedEventArgs e)
        {
            writeConfiguration();
        }

        /// <summary>
        /// Loads a JSON configuration chosen by the user into servo_config and shows it.
        /// </summary>
        private void cmd_menuOpenConfigFile(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "servo_config";
            dlg.DefaultExt = ".json";
            dlg.Filter = "JSON file (*.json)|*.json";

            if (dlg.ShowDialog() == true)
            {
                string txt;
                using (var stream = new StreamReader(dlg.FileName, false))
                {
                    txt = stream.ReadToEnd();
                }

                // Properties absent from the file keep the default 0 of a new ServoConfig. Keys
                // must match the property names, since matching is case-sensitive by default. A
                // file that does not parse, or holds null, leaves the current values in place.
                try
                {
                    servo_config = JsonSerializer.Deserialize<ServoConfig>(txt) ?? servo_config;
                }
                catch (JsonException ex)
                {
                    log("[ERROR]:", ex.ToString());
                }
            }

            // Runs even when the dialog is cancelled, so slider edits not yet copied into
            // servo_config are replaced by its values.
            updateToUI();
        }
        /// <summary>
        /// Saves servo_config as JSON, with the property names as keys, as cmd_menuOpenConfigFile
        /// expects.
        /// </summary>
        private void cmd_menuSaveConfigFile(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "servo_config";
            dlg.DefaultExt = ".json";
            dlg.Filter = "JSON file (*.json)|*.json";

            // Runs before the dialog, so servo_config takes the slider values even if saving is
            // cancelled.
            updateFromUI();

            if (dlg.ShowDialog() == true)
            {
                string txt = JsonSerializer.Serialize<ServoConfig>(servo_config);

                using (var stream = new StreamWriter(dlg.FileName, append: false))
                {
                    stream.Write(txt);
                }
            }
        }

        /// <summary>
        /// Closes the port before shutting the application down.
        /// </summary>
        private void cmd_exitProgram(object sender, ExecutedRoutedEventArgs e)
        {
            disconnectSerialDevice();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Checks connected itself rather than relying on the disabled write button.
        /// </summary>
        private void cmd_writeConfiguration(object sender, RoutedEventArgs e)
        {
            if(connected)
                writeConfiguration();
        }

        /// <summary>
        /// Same guard as the write handler: reading needs an open port.
        /// </summary>
        private void cmd_readConfiguration(object sender, RoutedEventArgs e)
        {
            if (connected)
                readConfiguration();
        }

        /// <summary>
        /// Each call becomes its own timestamped log line.
        /// </summary>
        private void cmd_showAboutInfo(object sender, RoutedEventArgs e)
        {
            log("> help --about");
            log("Servo Configuration Utility v1.0.2");
            log("For more information, please visit http://www.servo-maker.example");
        }

        /// <summary>
        /// Label and text are passed as separate parts, so log puts them on one line joined by a
        /// space.
        /// </summary>
        private void cmd_showParameterInfo(object sender, RoutedEventArgs e)
        {
            log("> help --parameters");
            log("======== Parameters ========");
            log("PWM Power (%):", "The duty cycle of the integrated motor driver output. 100 correspond to 100% duty cycle, and the motor will output greatest torque.");
            log("Sensitivity (us):", "The deadband of the input PWM signal. When the servo's current position is within the deadband range, the motor will not actuate.");
            log("PWM Min/Max Pulse Width (us):", "Defines the parameter of the HIGH pulse of the PWM input signal.");
            log("Servo Neutral (us):", "Defines the parameter of the MIDPOINT pulse of the PWM input signal.");
            log("Servo Angles:", "Defines the operation range of the lower range (PWM Min ~ Neutral) and the upper range (PWM Neutral ~ Max).");
            log("Inverted:", "If the servo output direction is inverted.");
            log("Stall Protection:", "If the servo output will be disabled under stall condition.");
            log("Loss-of-Signal Protection:", "If the servo will hold the current position when the input signal is lost.");
            log("Damping Factor:", "Defines the torque coefficient of the servo.");
            log("PID I/D/Integration Time:", "Defines the I, D, and integration time parameters of the integrated motor driver.");
            log("===========================");
        }

        /// <summary>
        /// Commits a textbox on Enter by finding its slider by name: config_kp_textbox maps to
        /// config_kp_slider.
        /// </summary>
        private void all_textbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            string sliderName = ((TextBox)sender).Name.Replace("_textbox", "_slider");
            Slider sl = (Slider)FindName(sliderName);

            if (sl == null) return;

            // With listening off, the slider handler leaves the typed text as it is.
            slider_evt_listening = false;
            /* Format the data */
            try
            {
                // Text that does not parse in the current culture, such as "abc", is ignored and
                // leaves the slider unchanged. WPF coerces a parsed value into the slider's
                // Minimum–Maximum range.
                sl.Value = double.Parse(((TextBox)sender).Text);
            }
            catch
            {

            }
            slider_evt_listening = true;
        }

        /// <summary>
        /// Mirrors a slider change into the textbox of the same name with "_slider" replaced by
        /// "_textbox".
        /// </summary>
        private void all_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!slider_evt_listening) return;

            string textboxName = ((Slider)sender).Name.Replace("_slider", "_textbox");
            TextBox tx = (TextBox)FindName(textboxName);

            // F0 rounds for display: 49.87 shows as "50", while the slider keeps the fraction.
            tx.Text = e.NewValue.ToString("F0");
        }
    }
}

/*
 * Lets the user pick a serial port and a baud rate. The port list comes from Comm_UART_Module when
 * the dialog opens and on each rescan. Connect turns the chosen entries into PortName and
 * PortSpeed, then closes the dialog with DialogResult true. Callers read those two public fields
 * after the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using tons;

namespace BraraTec
{
    public partial class DialogCommSet : Window
    {
        public string PortName = string.Empty;
        public int PortSpeed = 921600;
        public DialogCommSet()
        {
            InitializeComponent();
            DataContext = Application.Current.MainWindow;
            ScanPort();
            this.cmbxBaudRate.Items.Add("115200");
            this.cmbxBaudRate.Items.Add("576000");
            this.cmbxBaudRate.Items.Add("921600");
            // Index 2 is "921600", which matches the PortSpeed default.
            this.cmbxBaudRate.SelectedIndex = 2;
        }

        #region User clicked to re-scan the local COM ports.
        private void btnRescanUart_Click(object sender, RoutedEventArgs e)
        {
            ScanPort();
        }
        #endregion

        #region User clicked Connect button.
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbxBaudRate.SelectedIndex < 0 ||
                this.cmbxUartPorts.SelectedIndex < 0)
            {
                MessageBox.Show("請正確選擇通訊埠及速率參數", "設定錯誤", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Port entries are expected to hold the name in brackets, e.g. "USB Serial (COM3)":
            // the first cut gives "COM3)" and the next drops the closing bracket, leaving "COM3".
            PortName = cmbxUartPorts.Text.Substring(cmbxUartPorts.Text.IndexOf("(C") + 1);
            PortName = PortName.Substring(0, PortName.LastIndexOf(")"));
            PortSpeed = Convert.ToInt32(cmbxBaudRate.Text);
            this.DialogResult = true;
            this.Close();
        }
        #endregion

        /// <summary>
        /// 檢查可用的COM埠
        /// </summary>
        #region Update available COM port list.
        private Task ScanPort()
        {
            var curCursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            // Clearing first keeps a rescan from duplicating entries; the previous selection is
            // dropped, so Connect warns until a port is chosen again.
            cmbxUartPorts.Items.Clear();
            List<string> ports = Comm_UART_Module.GetActivePortsFullName();
            if (ports != null)
            {
                foreach (var p in ports)
                {
                    cmbxUartPorts.Items.Add(p);
                }
            }
            this.Cursor = curCursor;
            return Task.CompletedTask;
        }
        #endregion
    }
}

/*
 * Lets the user pick a message slot number and reports the choice through a static event. Each
 * time the combo box opens, it is refilled with the MessageID of every message in the shared list,
 * plus one number past the list's count. That way either an existing slot or the next new one can
 * be chosen. The add button raises OnAddMessageToVMS with the chosen number and closes the window.
 */
using LedmatrixControl.VMSStudioClasses;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowAddMessageToVMS.xaml
    /// </summary>
    public partial class WindowAddMessageToVMS : Window
    {
        public delegate void AddMessageEventHandler(int messageNumber);
        public static event AddMessageEventHandler OnAddMessageToVMS;
        private ObservableCollection<myMessage> VMSmList = new ObservableCollection<myMessage>();

        public WindowAddMessageToVMS(ObservableCollection<myMessage> VMSMessageList)
        {
            // The window keeps the caller's collection rather than the initializer's, so later
            // changes to that list show up the next time the drop-down opens.
            VMSmList = VMSMessageList;
            InitializeComponent();
            
        }

        private void cancelBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void addBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if(comboxBoxAddMessageNumber.SelectedIndex < 0)
            {
                msg.Text = "Invalid, Select a message number";
            }
            else
            {
                // The drop-down handler only adds int values, so SelectedItem is a boxed int and
                // the cast unboxes it.
                OnAddMessageToVMS((int)comboxBoxAddMessageNumber.SelectedItem);
                Close();
            }
        }

        private void comboxBoxAddMessageNumber_DropDownOpened(object sender, EventArgs e)
        {
            comboxBoxAddMessageNumber.Items.Clear();
           foreach(myMessage message in VMSmList)
            {
                comboxBoxAddMessageNumber.Items.Add(message.MessageID);
            }
            // With three messages in the list, 4 is offered as the slot for a new message.
            comboxBoxAddMessageNumber.Items.Add(VMSmList.Count + 1);
        }
    }
}

/*
 * Abstract base for a network channel: subclasses supply connecting, lifecycle and raw byte
 * sending, while the base adds a selection flag and framing. Setting IsSelected raises
 * PropertyChanged so bound views can refresh. SendContentWithLength prepends an optional
 * big-endian length header and hands the result to the subclass's SendByteContent.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Text;

namespace CalraNor.Common.Net
{
    public abstract class NetChannel
    {
        /// <summary>
        /// Starts selected.
        /// </summary>
        private bool isSelected = true;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The notification fires on every assignment, even when the value is unchanged.
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public abstract bool IsConnected();
        
        public abstract void Init();

        public abstract void Create();

        public abstract void ShutDown();

        public abstract void SendByteContent(byte[] content);

        public abstract void SendJsonContent(String content);

        public abstract void SetAutoConnect(bool flag);


        protected internal virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing happens.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SendContentWithLength(byte[] sendBuffer, int length)
        {
            // Null or empty payloads send nothing.
            if (sendBuffer == null || sendBuffer.Length == 0)
            {
                return;
            }

            byte[] content = null;
            if (length == 4)
            {
                int tempLen = sendBuffer.Length;
                // Converting to network order makes GetBytes produce big-endian bytes on any host;
                // for example, 300 becomes 00 00 01 2C.
                int sendLength = IPAddress.HostToNetworkOrder(tempLen);
                byte[] header = BitConverter.GetBytes(sendLength);
                content = new byte[tempLen + 4];
                Array.Copy(header, 0, content, 0, 4);
                Array.Copy(sendBuffer, 0, content, 4, tempLen);
            }
            else if (length == 2)
            {
                int tempLen = sendBuffer.Length;
                int sendLength = IPAddress.HostToNetworkOrder(tempLen);
                byte[] header = BitConverter.GetBytes(sendLength);
                content = new byte[tempLen + 2];
                // Copies bytes 2 and 3 of that header, which are the low 16 bits, so 300 gives 01
                // 2C; lengths above 65535 keep only those low bits.
                Array.Copy(header, 2, content, 0, 2);
                Array.Copy(sendBuffer, 0, content, 2, tempLen);
            }
            else if (length == 0)
            {
                // A length of 0 sends the payload unframed; any other length sends nothing.
                content = sendBuffer;
            }else
            {
                return;
            }
            SendByteContent(content);
        }
    }
}

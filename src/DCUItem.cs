/*
 * Base for device units that a controller starts with Enable and stops with Disable, exposing an
 * ID, a name, a status, an error code and a running flag. Statu, ErrorCode, Name and IsRunning
 * raise PropertyChanged only when the assigned value differs, on whichever thread makes the
 * assignment. WaitForDisabled depends on a subclass clearing IsRunning when its work ends.
 */
using System.Threading;
using System.ComponentModel;

namespace VELNONIA.OzDCU
{
    public abstract class DCUItem : INotifyPropertyChanged
    {
        #region Fields

        private string _name;
        private int _errorCode = 0;
        private LidarWare.Tools.ItemStatu _statu = LidarWare.Tools.ItemStatu.Invalid;
        private bool _isRunning = false;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        public abstract void Enable();
        public abstract void Disable();
        #endregion


        #region Properties

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        public LidarWare.Tools.ItemStatu Statu
        {
            get
            {
                return _statu;
            }
            set
            {
                // Comparing first means a repeated assignment, such as a worker loop setting the
                // same status on every pass, does not fire an event each time.
                if (_statu != value)
                {
                    _statu = value;
                    NotifyPropertyChanged("Statu");
                }
            }
        }

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                if (_errorCode != value)
                {
                    _errorCode = value;
                    NotifyPropertyChanged("ErrorCode");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 阻塞式等待模块停止完成
        /// </summary>
        public void WaitForDisabled()
        {
            // Polls every 500 ms. Returns at once if IsRunning is already false, and never returns
            // if a subclass leaves it true.
            while (IsRunning)
                Thread.Sleep(500);
        }

        protected void NotifyPropertyChanged(string name)
        {
            // The null-conditional call skips raising when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}

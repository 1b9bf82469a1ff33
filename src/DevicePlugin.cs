namespace CyreZo
{
	/// <summary>
	/// Base of every device plug-in. The host creates the plug-in, hands it its device through
	/// Device, subscribes to its events and then opens it.
	/// </summary>
	public abstract class DevicePlugin
	{
		#region Variable Declarations

		protected bool isCriticalActRunning;	//Set while an operation holds the device
		protected bool isReady;					//Set once the device is open
		protected bool enabled;
		protected Device device;				//The device handed by the host
		protected string profileName = "";		//Name of the profile in use
		protected Profile zmProfile;			//The profile in use

		#endregion

		/// <summary>
		/// The device that this plug-in drives. The host sets it before OpenDevice.
		/// </summary>
		public Device Device
		{
			get
			{
				return device;
			}
			set
			{
				device = value;
			}
		}

		/// <summary>
		/// Raised while the device is being opened.
		/// </summary>
		public abstract event StateChangedDelegate DeviceInitialized;

		public abstract bool OpenDevice();
		public abstract bool CloseDevice();
		public abstract void RefreshDeviceData();
		public abstract bool PauseProcess();
		public abstract bool ResumeProcess();
	}

	/// <summary>
	/// A device that a plug-in drives.
	/// </summary>
	public class Device
	{
		private string m_strDriver = "";
		private string m_strManufacturer = "";
		private string m_strFirmware = "";

		public string Driver
		{
			get
			{
				return m_strDriver;
			}
			set
			{
				m_strDriver = value;
			}
		}

		public string Manufacturer
		{
			get
			{
				return m_strManufacturer;
			}
			set
			{
				m_strManufacturer = value;
			}
		}

		public string Firmware
		{
			get
			{
				return m_strFirmware;
			}
			set
			{
				m_strFirmware = value;
			}
		}
	}

	/// <summary>
	/// A PC-card modem.
	/// </summary>
	public class PCCardModem : Device
	{
		private string m_strIMEINo = "";

		public string IMEINo
		{
			get
			{
				return m_strIMEINo;
			}
			set
			{
				m_strIMEINo = value;
			}
		}
	}
}

using NodaTime;

namespace Jalrobex.Pyxis.G3 {
	///<summary>
	/// This class provides information about the serial number
	///</summary>
	public sealed class RotatorSerialNumber : TimeStampedDataRecord {
		
		/// <summary>
		/// The serial number of the hardware.
		/// </summary>
		[ProtocolKeyName("Serial Number")]
		public int SerialNumber { get; internal set; }

		/// <summary>
		/// Parameterless constructor is public so the record can be created without a timestamp;
		/// SerialNumber stays settable only internally.
		/// </summary>
		public RotatorSerialNumber() : base() { }
		/// <summary>
		/// Internal constructor stamps the record with the instant the serial number was read.
		/// </summary>
		internal RotatorSerialNumber(Instant timestamp) : base(timestamp) { }
	}
}

using System.Runtime.InteropServices;

namespace SelmeTix.Installation.Windows
{
	/// <summary>
	/// A COM result code. It holds one 32-bit value, so it marshals as the HRESULT that COM
	/// methods with <see cref="System.Runtime.CompilerServices.MethodImplOptions.PreserveSig"/>
	/// return: bit 31 is the severity, bits 16-28 the facility and bits 0-15 the code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HRESULT
	{
		/// <summary>
		/// The facility that issued a result code.
		/// </summary>
		public enum FacilityCode
		{
			/// <summary>
			/// The code is a Win32 error number.
			/// </summary>
			FACILITY_WIN32 = 7,
		}

		#region Member Variables
		private int m_value;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the raw 32-bit result code.
		/// </summary>
		public int Value { get { return m_value; } }

		/// <summary>
		/// Gets whether the severity bit is clear (S_OK, S_FALSE and other success codes).
		/// </summary>
		public bool Succeeded { get { return m_value >= 0; } }

		/// <summary>
		/// Gets whether the severity bit is set.
		/// </summary>
		public bool IsError { get { return m_value < 0; } }

		/// <summary>
		/// Gets the facility, bits 16-28.
		/// </summary>
		public FacilityCode Facility { get { return (FacilityCode)((m_value >> 16) & 0x1FFF); } }

		/// <summary>
		/// Gets the code within the facility, bits 0-15.
		/// </summary>
		public uint ErrorCode { get { return (uint)m_value & 0xFFFF; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="HRESULT"/> struct.
		/// </summary>
		/// <param name="value">The raw 32-bit result code.</param>
		public HRESULT(int value)
		{
			m_value = value;
		}
		#endregion

		/// <summary>
		/// Gets whether the result code is a success code.
		/// </summary>
		public static bool SUCCEEDED(HRESULT hr)
		{
			return hr.Succeeded;
		}

		/// <summary>
		/// Formats the raw result code, for example "X" for hexadecimal.
		/// </summary>
		public string ToString(string format)
		{
			return m_value.ToString(format);
		}
	}
}

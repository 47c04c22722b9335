/*
 * Wraps a native date-time object from id3Bioseal.dll behind an IntPtr handle, exposing its year,
 * month, day, hour, minute and second as read-only properties and its validity checks as methods.
 * Each accessor calls the matching native function with the stored handle and turns any nonzero
 * return code into a BiosealException. The handle either comes from the native initializer, which
 * makes this wrapper its owner, or is passed in by the caller. ToString calls the native formatter
 * twice: once to learn the buffer size, then again to fill a UTF-8 buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
	public class DateTime : IDisposable
	{
	
		#region Imports

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_Initialize( out IntPtr phDateTime);
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_Dispose( out IntPtr phDateTime );
			
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetYear( IntPtr hdateTime, out Int32 year );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetMonth( IntPtr hdateTime, out Int32 month );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetDay( IntPtr hdateTime, out Int32 day );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetHour( IntPtr hdateTime, out Int32 hour );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetMinute( IntPtr hdateTime, out Int32 minute );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_GetSecond( IntPtr hdateTime, out Int32 second );
			
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_IsValid( IntPtr hdateTime, out Boolean result );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_IsTimeValid( IntPtr hdateTime, out Boolean result );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_IsDateValid( IntPtr hdateTime, out Boolean result );
		
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_IsDateTimeValid( IntPtr hdateTime, out Boolean result );
						
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 id3BiosealDateTime_ToString( IntPtr hdateTime, [Out] Byte[] result, ref Int32 resultSize );
				
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Runs once, before the first instance is created or any static member is used, so
		/// BiosealAssembly.Initialize is called before any native function here.
		/// </summary>
		static DateTime()
		{
			BiosealAssembly.Initialize(null);		
		}
		
		
		/// <summary>
		/// Stays IntPtr.Zero until the native initializer or the caller supplies a value; every
		/// getter and check passes it unchanged to the native side.
		/// </summary>
		protected IntPtr handle = IntPtr.Zero;
		/// <summary>
		/// True means Dispose and the finalizer release the native object; false means the handle
		/// is borrowed and left alone.
		/// </summary>
		protected Boolean disposable = true;
		
		/// <summary>
		/// Asks the native library to allocate a new object into handle; a nonzero code throws, so
		/// no instance is returned with a failed handle.
		/// </summary>
		public DateTime() 
		{
			Int32 result = id3BiosealDateTime_Initialize( out handle );
			if ( result != 0 )
			{
				throw new BiosealException( result );
			}
		}


		/// <summary>
		/// A nonzero handle is treated as borrowed and disposable becomes false, so this wrapper
		/// never releases it; passing IntPtr.Zero leaves disposable true.
		/// </summary>
		public DateTime( IntPtr handle )
		{
			this.handle = handle;
			this.disposable = (handle == IntPtr.Zero);
		}

		
		/// <summary>
		/// Only owned handles reach the native dispose, which receives the field as an out argument
		/// and may overwrite it. Its return code is not checked. SuppressFinalize then keeps the
		/// finalizer from releasing the object a second time.
		/// </summary>
		public void Dispose() 
		{
			if ( disposable )
			{
				id3BiosealDateTime_Dispose(out handle);
				GC.SuppressFinalize(this);
			}
		}
		
		/// <summary>
		/// Releases an owned object that was never disposed explicitly once the wrapper is
		/// collected.
		/// </summary>
		~DateTime()
		{
			Dispose();
		}
		
		
		#endregion


		public IntPtr Handle
		{
			get { return handle; }
		}


		/// <summary>
		/// Each read makes a fresh native call through GetYear; nothing is cached, so a failing
		/// native call surfaces as an exception from the property itself.
		/// </summary>
		public Int32 Year
		{
			get { return GetYear(); }
		}


		public Int32 Month
		{
			get { return GetMonth(); }
		}
		

		public Int32 Day
		{
			get { return GetDay(); }
		}
		

		public Int32 Hour
		{
			get { return GetHour(); }
		}
		

		public Int32 Minute
		{
			get { return GetMinute(); }
		}
		

		public Int32 Second
		{
			get { return GetSecond(); }
		}
		
		
		/// <summary>
		/// Returns the native value only when the call reports 0; the same pattern repeats for
		/// month, day, hour, minute and second.
		/// </summary>
		protected Int32 GetYear()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetYear( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		protected Int32 GetMonth()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetMonth( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		protected Int32 GetDay()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetDay( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		protected Int32 GetHour()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetHour( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		protected Int32 GetMinute()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetMinute( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		protected Int32 GetSecond()
		{
			Int32 result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_GetSecond( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}


		/// <summary>
		/// The four checks share one shape, and the rules for what counts as valid are decided by
		/// the native library, not here.
		/// </summary>
		public Boolean IsValid()
		{
			Boolean result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_IsValid( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}

		public Boolean IsTimeValid()
		{
			Boolean result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_IsTimeValid( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}

		public Boolean IsDateValid()
		{
			Boolean result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_IsDateValid( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}		
		
		public Boolean IsDateTimeValid()
		{
			Boolean result;
			Int32 resultCode;

			resultCode = id3BiosealDateTime_IsDateTimeValid( handle, out result );
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
			return result;
		}

	
		/// <summary>
		/// First call passes a null buffer with size -1; a return of -1 means the size was written
		/// into resultSize. For example, if the native side reports 19, a 19-byte array is
		/// allocated and the call repeats. Any other nonzero code, from either call, throws.
		/// </summary>
		public override String ToString()
		{
			Byte[] result = null;
			Int32 resultSize = -1;
			Int32 resultCode;
			
			resultCode = id3BiosealDateTime_ToString( handle, result, ref resultSize );
			if ( resultCode == -1 )
			{
				result = new Byte[resultSize];
				resultCode = id3BiosealDateTime_ToString( handle, result, ref resultSize );
			}
			if ( resultCode != 0 )
			{
				throw new BiosealException( resultCode);
			}
		
			// Decodes exactly resultSize bytes, the length left by the last native call, rather
			// than the whole array.
			return System.Text.Encoding.UTF8.GetString(result, 0, resultSize );
		}
	
	}
}

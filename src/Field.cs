/*
 * Wraps one node of a tree of named, typed values held by the native id3Bioseal library behind an
 * opaque handle, and reads it through P/Invoke. Every getter passes the handle to a matching
 * native function, checks the integer return code (0 means success, anything else becomes a
 * BiosealException), and converts the result. Strings and byte or number arrays use a two-call
 * size protocol, and object results are written into a freshly created wrapper whose handle the
 * native call fills. A node with children can be looked up by key, walked by index, enumerated
 * through FieldEnumerator, or bound to UI lists through IListSource, and each child comes back as
 * a new Field that owns its own handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
	/// <summary>
	/// Implements IEnumerable and IListSource so a field holding children can be used directly in
	/// foreach loops and as a data-binding source.
	/// </summary>
	public class Field : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
	{
		/// <summary>
		/// The runtime runs this once, before the first Field is created or any static member is
		/// used, so the native library is set up before any id3BiosealField_* call is made.
		/// </summary>
		static Field()
		{
			BiosealAssembly.Initialize(null);
		}
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_Initialize(out IntPtr phField);
		/// <summary>
		/// The native object this wrapper refers to; every getter passes it to the native side, and
		/// IntPtr.Zero means no native object has been attached.
		/// </summary>
		protected IntPtr handle = IntPtr.Zero;
		/// <summary>
		/// Decides whether Dispose releases the handle; a wrapper around a handle owned elsewhere
		/// must leave it alone.
		/// </summary>
		protected bool disposable = true;
		/// <summary>
		/// Allocates a new, empty native field; getters such as Get and GetObjectAtIndex create one
		/// this way and let the native call fill it.
		/// </summary>
		public Field()
		{
			int result = Field.id3BiosealField_Initialize(out this.handle);
			if (result != 0) {
				throw new BiosealException(result);
			}
		}
		/// <summary>
		/// Wraps an existing handle without allocating. A non-zero handle is treated as owned by
		/// someone else, so Dispose and the finalizer will not release it; only a zero handle
		/// leaves the wrapper marked as disposable.
		/// </summary>
		public Field(IntPtr handle)
		{
			this.handle = handle;
			this.disposable = (handle == IntPtr.Zero);
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_Dispose(out IntPtr phField);
		/// <summary>
		/// Passes the handle by reference so the native side can release it and reset the field,
		/// then suppresses finalization so the native release is not repeated by the finalizer.
		/// </summary>
		public void Dispose()
		{
			if (this.disposable) {
				Field.id3BiosealField_Dispose(out this.handle);
				System.GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// Safety net for wrappers that were never disposed explicitly; it goes through the same
		/// ownership check as Dispose.
		/// </summary>
		~Field()
		{
			this.Dispose();
		}
		/// <summary>
		/// Exposes the raw handle so that native calls on other wrappers can take this field as an
		/// argument to fill or read.
		/// </summary>
		public IntPtr Handle
		{
			get { return this.handle; }
		}

		/// <summary>
		/// Indexer by key; same as Get, so each access allocates a new Field that the caller must
		/// dispose.
		/// </summary>
		public Field this[string i]
		{
			get { return this.Get(i); }
		}

		/// <summary>
		/// Queried from the native side on every read; nothing is cached, so the count reflects the
		/// current native state.
		/// </summary>
		public int Count
		{
			get
			{
				return this.GetCount();
			}
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetFieldType(IntPtr hfield, out FieldType fieldType);
		/// <summary>
		/// Reports which kind of value the field holds, which tells the caller which ValueAs*
		/// property applies.
		/// </summary>
		public FieldType FieldType
		{
			get
			{
				return this.GetFieldType();
			}
		}
		protected FieldType GetFieldType()
		{
			int returnCode;
			FieldType fieldType;

			returnCode = Field.id3BiosealField_GetFieldType(this.handle, out fieldType);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return fieldType;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetName(IntPtr hfield, [Out] Byte[] name, ref int nameSize);
		public string Name
		{
			get
			{
				return this.GetName();
			}
		}
		/// <summary>
		/// Uses the two-call size protocol: the first call passes no buffer and a size of -1, and a
		/// return of -1 means the native side has written the needed byte count into nameSize. The
		/// buffer is then allocated at that size and the call repeated to fill it. For example, a
		/// name needing 12 bytes gives nameSize 12 after the first call, and the second call copies
		/// those 12 bytes.
		/// </summary>
		protected string GetName()
		{
			Byte[] name = null;
			int nameSize = -1;
			int returnCode = Field.id3BiosealField_GetName(this.handle, name, ref nameSize);
			if (returnCode == -1) {
				name = new Byte[nameSize];
				returnCode = Field.id3BiosealField_GetName(this.handle, name, ref nameSize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			// Decodes only the first nameSize bytes as UTF-8, as reported back by the second call.
			return Encoding.UTF8.GetString(name, 0, nameSize);
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsInteger(IntPtr hfield, out long valueAsInteger);
		/// <summary>
		/// Each ValueAs* property reads the stored value in one representation; whether a given
		/// representation is allowed for the field's type is decided by the native side, which
		/// reports a non-zero code that becomes an exception.
		/// </summary>
		public long ValueAsInteger
		{
			get
			{
				return this.GetValueAsInteger();
			}
		}
		protected long GetValueAsInteger()
		{
			int returnCode;
			long valueAsInteger;

			returnCode = Field.id3BiosealField_GetValueAsInteger(this.handle, out valueAsInteger);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsInteger;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsBoolean(IntPtr hfield, out Boolean valueAsBoolean);
		/// <summary>
		/// [Out] is not needed on a scalar out parameter; the marshaler copies the native bool into
		/// the managed Boolean after the call.
		/// </summary>
		public Boolean ValueAsBoolean
		{
			get
			{
				return this.GetValueAsBoolean();
			}
		}
		protected Boolean GetValueAsBoolean()
		{
			int returnCode;
			Boolean valueAsBoolean;

			returnCode = Field.id3BiosealField_GetValueAsBoolean(this.handle, out valueAsBoolean);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsBoolean;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsFloat(IntPtr hfield, out float valueAsFloat);
		/// <summary>
		/// Reads the value as a single-precision float through the same return-code check as the
		/// other scalar getters.
		/// </summary>
		public float ValueAsFloat
		{
			get
			{
				return this.GetValueAsFloat();
			}
		}
		protected float GetValueAsFloat()
		{
			int returnCode;
			float valueAsFloat;

			returnCode = Field.id3BiosealField_GetValueAsFloat(this.handle, out valueAsFloat);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsFloat;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsString(IntPtr hfield, [Out] Byte[] valueAsString, ref int valueAsStringSize);
		public string ValueAsString
		{
			get
			{
				return this.GetValueAsString();
			}
		}
		/// <summary>
		/// Same two-call size protocol as GetName, then decodes exactly valueAsStringSize bytes as
		/// UTF-8.
		/// </summary>
		protected string GetValueAsString()
		{
			Byte[] valueAsString = null;
			int valueAsStringSize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsString(this.handle, valueAsString, ref valueAsStringSize);
			if (returnCode == -1) {
				valueAsString = new Byte[valueAsStringSize];
				returnCode = Field.id3BiosealField_GetValueAsString(this.handle, valueAsString, ref valueAsStringSize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return Encoding.UTF8.GetString(valueAsString, 0, valueAsStringSize);
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsBinary(IntPtr hfield, Byte[] valueAsBinary, ref int valueAsBinarySize);
		public Byte[] ValueAsBinary
		{
			get
			{
				return this.GetValueAsBinary();
			}
		}
		/// <summary>
		/// Same two-call size protocol; byte arrays are blittable, so the native side writes
		/// straight into the pinned managed buffer even without an [Out] attribute.
		/// </summary>
		protected Byte[] GetValueAsBinary()
		{
			Byte[] valueAsBinary = null;
			int valueAsBinarySize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsBinary(this.handle, valueAsBinary, ref valueAsBinarySize);
			if (returnCode == -1) {
				valueAsBinary = new Byte[valueAsBinarySize];
				returnCode = Field.id3BiosealField_GetValueAsBinary(this.handle, valueAsBinary, ref valueAsBinarySize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			// Returns the allocated buffer as a whole rather than a slice of valueAsBinarySize
			// bytes.
			return valueAsBinary;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsDate(IntPtr hfield, IntPtr hvalueAsDate);
		public DateTime ValueAsDate
		{
			get
			{
				return this.GetValueAsDate();
			}
		}
		/// <summary>
		/// Creates an empty date object first, and the native call fills it through its handle; the
		/// caller owns the returned object.
		/// </summary>
		protected DateTime GetValueAsDate()
		{
			DateTime valueAsDate = new DateTime();
			int returnCode = Field.id3BiosealField_GetValueAsDate(this.handle, valueAsDate.Handle);
			// Handle null
			if (returnCode == -2 /*E_ISNIL*/) {
				// A return of -2 means the field holds no date, so the pre-allocated object is
				// released and null is returned instead of an exception.
				valueAsDate.Dispose();
				return null;
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsDate;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsTime(IntPtr hfield, IntPtr hvalueAsTime);
		public DateTime ValueAsTime
		{
			get
			{
				return this.GetValueAsTime();
			}
		}
		/// <summary>
		/// Same pattern as GetValueAsDate: fill a new object through its handle, and turn code -2
		/// into a null result after disposing that object.
		/// </summary>
		protected DateTime GetValueAsTime()
		{
			DateTime valueAsTime = new DateTime();
			int returnCode = Field.id3BiosealField_GetValueAsTime(this.handle, valueAsTime.Handle);
			// Handle null
			if (returnCode == -2 /*E_ISNIL*/) {
				valueAsTime.Dispose();
				return null;
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsTime;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsDateTime(IntPtr hfield, IntPtr hvalueAsDateTime);
		public DateTime ValueAsDateTime
		{
			get
			{
				return this.GetValueAsDateTime();
			}
		}
		/// <summary>
		/// Same fill-through-handle pattern as the date and time getters, including the null result
		/// for code -2.
		/// </summary>
		protected DateTime GetValueAsDateTime()
		{
			DateTime valueAsDateTime = new DateTime();
			int returnCode = Field.id3BiosealField_GetValueAsDateTime(this.handle, valueAsDateTime.Handle);
			// Handle null
			if (returnCode == -2 /*E_ISNIL*/) {
				valueAsDateTime.Dispose();
				return null;
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsDateTime;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsTimestamp(IntPtr hfield, out long valueAsTimestamp);
		public long ValueAsTimestamp
		{
			get
			{
				return this.GetValueAsTimestamp();
			}
		}
		/// <summary>
		/// Returns the timestamp as a raw 64-bit integer with no conversion on the managed side.
		/// </summary>
		protected long GetValueAsTimestamp()
		{
			int returnCode;
			long valueAsTimestamp;

			returnCode = Field.id3BiosealField_GetValueAsTimestamp(this.handle, out valueAsTimestamp);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsTimestamp;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsIntegerArray(IntPtr hfield, long[] valueAsIntegerArray, ref int valueAsIntegerArraySize);
		public long[] ValueAsIntegerArray
		{
			get
			{
				return this.GetValueAsIntegerArray();
			}
		}
		/// <summary>
		/// Same two-call size protocol with a long buffer; valueAsIntegerArraySize counts elements
		/// here, not bytes, because the array is allocated with that many longs.
		/// </summary>
		protected long[] GetValueAsIntegerArray()
		{
			long[] valueAsIntegerArray = null;
			int valueAsIntegerArraySize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsIntegerArray(this.handle, valueAsIntegerArray, ref valueAsIntegerArraySize);
			if (returnCode == -1) {
				valueAsIntegerArray = new long[valueAsIntegerArraySize];
				returnCode = Field.id3BiosealField_GetValueAsIntegerArray(this.handle, valueAsIntegerArray, ref valueAsIntegerArraySize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsIntegerArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsBooleanArray(IntPtr hfield, [Out] Boolean[] valueAsBooleanArray, ref int valueAsBooleanArraySize);
		public Boolean[] ValueAsBooleanArray
		{
			get
			{
				return this.GetValueAsBooleanArray();
			}
		}
		/// <summary>
		/// Boolean is not blittable, so the [Out] attribute on the native declaration is what makes
		/// the marshaler copy the filled values back into this array after the second call.
		/// </summary>
		protected Boolean[] GetValueAsBooleanArray()
		{
			Boolean[] valueAsBooleanArray = null;
			int valueAsBooleanArraySize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsBooleanArray(this.handle, valueAsBooleanArray, ref valueAsBooleanArraySize);
			if (returnCode == -1) {
				valueAsBooleanArray = new Boolean[valueAsBooleanArraySize];
				returnCode = Field.id3BiosealField_GetValueAsBooleanArray(this.handle, valueAsBooleanArray, ref valueAsBooleanArraySize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsBooleanArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsFloatArray(IntPtr hfield, float[] valueAsFloatArray, ref int valueAsFloatArraySize);
		public float[] ValueAsFloatArray
		{
			get
			{
				return this.GetValueAsFloatArray();
			}
		}
		/// <summary>
		/// Same two-call size protocol, sized in float elements; float arrays are blittable, so the
		/// native side writes into the pinned buffer.
		/// </summary>
		protected float[] GetValueAsFloatArray()
		{
			float[] valueAsFloatArray = null;
			int valueAsFloatArraySize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsFloatArray(this.handle, valueAsFloatArray, ref valueAsFloatArraySize);
			if (returnCode == -1) {
				valueAsFloatArray = new float[valueAsFloatArraySize];
				returnCode = Field.id3BiosealField_GetValueAsFloatArray(this.handle, valueAsFloatArray, ref valueAsFloatArraySize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsFloatArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsStringArray(IntPtr hfield, IntPtr hvalueAsStringArray);
		public StringArray ValueAsStringArray
		{
			get
			{
				return this.GetValueAsStringArray();
			}
		}
		/// <summary>
		/// Fills a new StringArray through its handle. Unlike the date getters there is no -2 case
		/// here, so any non-zero code, including -2, throws.
		/// </summary>
		protected StringArray GetValueAsStringArray()
		{
			StringArray valueAsStringArray = new StringArray();
			int returnCode = Field.id3BiosealField_GetValueAsStringArray(this.handle, valueAsStringArray.Handle);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsStringArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsDateTimeArray(IntPtr hfield, IntPtr hvalueAsDateTimeArray);
		public DateTimeArray ValueAsDateTimeArray
		{
			get
			{
				return this.GetValueAsDateTimeArray();
			}
		}
		/// <summary>
		/// Same fill-through-handle pattern as GetValueAsStringArray, with any non-zero code raised
		/// as an exception.
		/// </summary>
		protected DateTimeArray GetValueAsDateTimeArray()
		{
			DateTimeArray valueAsDateTimeArray = new DateTimeArray();
			int returnCode = Field.id3BiosealField_GetValueAsDateTimeArray(this.handle, valueAsDateTimeArray.Handle);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsDateTimeArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetValueAsTimestampArray(IntPtr hfield, long[] valueAsTimestampArray, ref int valueAsTimestampArraySize);
		public long[] ValueAsTimestampArray
		{
			get
			{
				return this.GetValueAsTimestampArray();
			}
		}
		/// <summary>
		/// Identical in shape to GetValueAsIntegerArray: size query, allocation of that many longs,
		/// then a second call to fill them.
		/// </summary>
		protected long[] GetValueAsTimestampArray()
		{
			long[] valueAsTimestampArray = null;
			int valueAsTimestampArraySize = -1;
			int returnCode = Field.id3BiosealField_GetValueAsTimestampArray(this.handle, valueAsTimestampArray, ref valueAsTimestampArraySize);
			if (returnCode == -1) {
				valueAsTimestampArray = new long[valueAsTimestampArraySize];
				returnCode = Field.id3BiosealField_GetValueAsTimestampArray(this.handle, valueAsTimestampArray, ref valueAsTimestampArraySize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return valueAsTimestampArray;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetIsNull(IntPtr hfield, out Boolean isNull);
		/// <summary>
		/// Lets callers test for an empty value before choosing a ValueAs* getter.
		/// </summary>
		public Boolean IsNull
		{
			get
			{
				return this.GetIsNull();
			}
		}
		protected Boolean GetIsNull()
		{
			int returnCode;
			Boolean isNull;

			returnCode = Field.id3BiosealField_GetIsNull(this.handle, out isNull);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return isNull;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetContainsBiometrics(IntPtr hfield, out Boolean containsBiometrics);
		/// <summary>
		/// Queried from the native side on each read, like the other flags.
		/// </summary>
		public Boolean ContainsBiometrics
		{
			get
			{
				return this.GetContainsBiometrics();
			}
		}
		protected Boolean GetContainsBiometrics()
		{
			int returnCode;
			Boolean containsBiometrics;

			returnCode = Field.id3BiosealField_GetContainsBiometrics(this.handle, out containsBiometrics);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return containsBiometrics;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetExtensionType(IntPtr hfield, out FieldExtensionType extensionType);
		/// <summary>
		/// Identifies which extension, if any, is attached; FieldExtension gives access to the
		/// extension object itself.
		/// </summary>
		public FieldExtensionType ExtensionType
		{
			get
			{
				return this.GetExtensionType();
			}
		}
		protected FieldExtensionType GetExtensionType()
		{
			int returnCode;
			FieldExtensionType extensionType;

			returnCode = Field.id3BiosealField_GetExtensionType(this.handle, out extensionType);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return extensionType;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetFieldExtension(IntPtr hfield, IntPtr hfieldExtension);
		public Extension FieldExtension
		{
			get
			{
				return this.GetFieldExtension();
			}
		}
		/// <summary>
		/// Fills a new Extension through its handle; code -2 means no extension is attached, and in
		/// that case the object is disposed and null is returned.
		/// </summary>
		protected Extension GetFieldExtension()
		{
			Extension fieldExtension = new Extension();
			int returnCode = Field.id3BiosealField_GetFieldExtension(this.handle, fieldExtension.Handle);
			// Handle null
			if (returnCode == -2 /*E_ISNIL*/) {
				fieldExtension.Dispose();
				return null;
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return fieldExtension;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetVisibilityCondition(IntPtr hfield, out VisibilityCondition visibilityCondition);
		/// <summary>
		/// Returned as the enum type declared on the native signature, so a value outside the
		/// enum's named members is passed through unchanged.
		/// </summary>
		public VisibilityCondition VisibilityCondition
		{
			get
			{
				return this.GetVisibilityCondition();
			}
		}
		protected VisibilityCondition GetVisibilityCondition()
		{
			int returnCode;
			VisibilityCondition visibilityCondition;

			returnCode = Field.id3BiosealField_GetVisibilityCondition(this.handle, out visibilityCondition);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return visibilityCondition;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetKeys(IntPtr hfield, IntPtr hkeys);
		public StringArray Keys
		{
			get
			{
				return this.GetKeys();
			}
		}
		/// <summary>
		/// Fills a new StringArray with this field's child keys; the caller must dispose it, as
		/// GetList and FieldEnumerator do with using blocks.
		/// </summary>
		protected StringArray GetKeys()
		{
			StringArray keys = new StringArray();
			int returnCode = Field.id3BiosealField_GetKeys(this.handle, keys.Handle);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return keys;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_Get(IntPtr hfield, byte[] key, IntPtr hfieldItem);
		/// <summary>
		/// Looks up a child by key and returns it as a new, owning wrapper.
		/// </summary>
		public Field Get(string key)
		{
			// Appends a terminating NUL before encoding so the native side receives a
			// NUL-terminated UTF-8 string; a null key is passed through as a null pointer.
			byte[] keyUtf8 = key == null ? null : Encoding.UTF8.GetBytes(key + "\0");

			// The child wrapper is allocated before the call because the native function writes
			// into an existing handle rather than returning a new one.
			Field fieldItem = new Field();
			int returnCode = Field.id3BiosealField_Get(this.handle, keyUtf8, fieldItem.Handle);
			if (returnCode != 0) {
				// Releases the wrapper allocated above so a failed lookup does not leave a native
				// object behind.
				fieldItem.Dispose();
				throw new BiosealException(returnCode);
			}

			return fieldItem;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetCount(IntPtr hfield, out int count);
		/// <summary>
		/// Public form of the count query that the Count property and FieldEnumerator both call.
		/// </summary>
		public int GetCount()
		{
			int returnCode;
			int count;

			returnCode = Field.id3BiosealField_GetCount(this.handle, out count);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return count;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_ContainsKey(IntPtr hfield, byte[] key, out bool result);
		/// <summary>
		/// Encodes the key the same NUL-terminated way as Get, but only reports whether the key
		/// exists instead of allocating a child.
		/// </summary>
		public bool ContainsKey(string key)
		{
			byte[] keyUtf8 = key == null ? null : Encoding.UTF8.GetBytes(key + "\0");

			int returnCode;
			bool result;

			returnCode = Field.id3BiosealField_ContainsKey(this.handle, keyUtf8, out result);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return result;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetObjectAtIndex(IntPtr hfield, int index, IntPtr hitem);
		/// <summary>
		/// Positional counterpart of Get: allocates the wrapper, lets the native side fill it for
		/// the given index, and disposes it if the call fails.
		/// </summary>
		public Field GetObjectAtIndex(int index)
		{
			Field item = new Field();
			int returnCode = Field.id3BiosealField_GetObjectAtIndex(this.handle, index, item.Handle);
			if (returnCode != 0) {
				item.Dispose();
				throw new BiosealException(returnCode);
			}

			return item;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetBinaryAtIndex(IntPtr hfield, int index, Byte[] item, ref int itemSize);
		/// <summary>
		/// Two-call size protocol per element: for example, if the item at index 3 is 40 bytes, the
		/// first call reports 40 and returns -1, and the second call fills a 40-byte buffer.
		/// </summary>
		public Byte[] GetBinaryAtIndex(int index)
		{
			Byte[] item = null;
			int itemSize = -1;
			int returnCode = Field.id3BiosealField_GetBinaryAtIndex(this.handle, index, item, ref itemSize);
			if (returnCode == -1) {
				item = new Byte[itemSize];
				returnCode = Field.id3BiosealField_GetBinaryAtIndex(this.handle, index, item, ref itemSize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return item;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_SetTimeZoneOffset(IntPtr hfield, int offsetInSeconds);
		/// <summary>
		/// Takes the offset in seconds; for example, two hours is passed as 7200.
		/// </summary>
		public void SetTimeZoneOffset(int offsetInSeconds)
		{
			int returnCode = Field.id3BiosealField_SetTimeZoneOffset(this.handle, offsetInSeconds);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_ContainsExtension(IntPtr hfield, FieldExtensionType extensionType, out Boolean result);
		/// <summary>
		/// The enum value is passed to the native side as is, and the answer comes back through the
		/// out parameter.
		/// </summary>
		public Boolean ContainsExtension(FieldExtensionType extensionType)
		{
			int returnCode;
			Boolean result;

			returnCode = Field.id3BiosealField_ContainsExtension(this.handle, extensionType, out result);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return result;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_ContainsExtensionByName(IntPtr hfield, byte[] extensionName, out bool result);
		/// <summary>
		/// Name-based variant of ContainsExtension, with the name sent as a NUL-terminated UTF-8
		/// string or as null.
		/// </summary>
		public bool ContainsExtensionByName(string extensionName)
		{
			byte[] extensionNameUtf8 = extensionName == null ? null : Encoding.UTF8.GetBytes(extensionName + "\0");

			int returnCode;
			bool result;

			returnCode = Field.id3BiosealField_ContainsExtensionByName(this.handle, extensionNameUtf8, out result);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return result;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_ContainsBiometricData(IntPtr hfield, BiometricDataType biometricDataType, byte[] biometricFormat, out bool result);
		/// <summary>
		/// Both the data type and an optional format string go to the native side; a null format is
		/// passed as a null pointer.
		/// </summary>
		public bool ContainsBiometricData(BiometricDataType biometricDataType, string biometricFormat)
		{
			byte[] biometricFormatUtf8 = biometricFormat == null ? null : Encoding.UTF8.GetBytes(biometricFormat + "\0");

			int returnCode;
			bool result;

			returnCode = Field.id3BiosealField_ContainsBiometricData(this.handle, biometricDataType, biometricFormatUtf8, out result);
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return result;
		}

		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetLocalizedLabel(IntPtr hfield, byte[] language, [Out] byte[] label, ref int labelSize);
		/// <summary>
		/// Combines a NUL-terminated language string with the two-call size protocol for the
		/// result, resending the same language bytes on the second call.
		/// </summary>
		public string GetLocalizedLabel(string language)
		{
			byte[] languageUtf8 = language == null ? null : Encoding.UTF8.GetBytes(language + "\0");

			byte[] label = null;
			int labelSize = -1;
			int returnCode = Field.id3BiosealField_GetLocalizedLabel(this.handle, languageUtf8, label, ref labelSize);
			if (returnCode == -1) {
				label = new byte[labelSize];
				returnCode = Field.id3BiosealField_GetLocalizedLabel(this.handle, languageUtf8, label, ref labelSize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return Encoding.UTF8.GetString(label, 0, labelSize);
		}
		[DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int id3BiosealField_GetLocalizedValue(IntPtr hfield, byte[] language, [Out] byte[] value, ref int valueSize);
		/// <summary>
		/// Same shape as GetLocalizedLabel, returning the localized form of the value instead of
		/// the label.
		/// </summary>
		public string GetLocalizedValue(string language)
		{
			byte[] languageUtf8 = language == null ? null : Encoding.UTF8.GetBytes(language + "\0");

			byte[] value = null;
			int valueSize = -1;
			int returnCode = Field.id3BiosealField_GetLocalizedValue(this.handle, languageUtf8, value, ref valueSize);
			if (returnCode == -1) {
				value = new byte[valueSize];
				returnCode = Field.id3BiosealField_GetLocalizedValue(this.handle, languageUtf8, value, ref valueSize);
			}
			if (returnCode != 0) {
				throw new BiosealException(returnCode);
			}

			return Encoding.UTF8.GetString(value, 0, valueSize);
		}

		/// <summary>
		/// Each enumeration takes its own snapshot of the keys through a new FieldEnumerator.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() => new FieldEnumerator(this);

		/// <summary>
		/// False tells data binding that the list returned by GetList is the data itself, not a
		/// list of further lists.
		/// </summary>
		bool IListSource.ContainsListCollection => false;

		/// <summary>
		/// Builds a BindingList with one child Field per key; each entry owns its native handle, so
		/// whoever takes the list is responsible for those objects.
		/// </summary>
		System.Collections.IList IListSource.GetList() {
			BindingList<Field> list = new BindingList<Field>();
			// The key array is only needed while the list is built, so it is disposed at the end
			// of this block.
			using (StringArray keys = this.Keys) {
				int n = keys.GetCount();
				for (int i = 0; i < n; i++) {
					// Each key goes through Get, which allocates a new wrapper per child.
					list.Add(this.Get(keys.Get(i)));
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Enumerates a field's children by key: it copies the keys once when created and fetches each
	/// child by key when Current is read.
	/// </summary>
	class FieldEnumerator : System.Collections.IEnumerator
	{
		/// <summary>
		/// The field being enumerated; its children are fetched from it on demand.
		/// </summary>
		Field list_;
		/// <summary>
		/// Managed copy of the keys, so the native key array can be released as soon as the
		/// constructor finishes.
		/// </summary>
		List<string> keys_;
		/// <summary>
		/// Starts at -1, before the first element, as IEnumerator requires; MoveNext moves it to 0.
		/// </summary>
		int position_ = -1;
		/// <summary>
		/// Number of children counted when the enumerator was created; later changes to the field
		/// are not seen.
		/// </summary>
		int count_;
		public FieldEnumerator(Field list)
		{
			this.list_ = list;
			// The count is read before the keys, and the loop below copies exactly that many keys
			// from the array.
			this.count_ = this.list_.GetCount();

			this.keys_ = new List<string>();
			using (StringArray keys = this.list_.Keys)
			{
				// Copies keys by index up to the count captured above.
				for (int i = 0; i < this.count_; i++) {
					keys_.Add(keys.Get(i));
				}
			}
		}
		/// <summary>
		/// Each read calls Get, so every access allocates a new Field; reading Current twice gives
		/// two separate wrappers for the same child.
		/// </summary>
		public object Current {
			get {
				// Before the first MoveNext or after Reset the position is -1, and indexing the
				// list with it throws ArgumentOutOfRangeException.
				return this.list_.Get(this.keys_[this.position_]);
			}
		}

		/// <summary>
		/// Advances first and then checks the bound, so with three children the calls return true
		/// for positions 0, 1 and 2 and false at 3.
		/// </summary>
		public bool MoveNext()
		{
			this.position_++;
			return this.position_ < count_;
		}
		/// <summary>
		/// Returns to the state before the first element without copying the keys again.
		/// </summary>
		public void Reset()
		{
			this.position_ = -1;
		}
	}
}

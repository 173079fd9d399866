/*
 * Holds a growable byte buffer with separate read and write cursors, used to append data and read
 * back ints, shorts, strings and raw bytes in a chosen byte order. Every write goes through
 * CheckCap, which either compacts the live bytes to the front or reallocates a larger array before
 * bytes are copied in. Reads advance readIdx through InnerReadedN, and once the reader catches up
 * with the writer all indices drop back to zero so the array is reused from its start. The static
 * helpers convert between values and byte arrays, reversing bytes when the requested order differs
 * from the machine's.
 */
using UnityEngine;
using System.Text;
using ValnoVia.Util;

namespace ValnoVia.Net
{
	using System;
	using System.IO;
	
	public class KByteStream
	{
		#region Static Func 
		/// <summary>
		/// Detects the machine byte order once: 0x55000000 puts 0x55 in the first byte only on a
		/// big-endian machine, otherwise that byte is 0 and the machine is taken as little-endian.
		/// </summary>
		static KByteStream(){

			int testMark = 0x55000000;

			byte[] tbs = BitConverter.GetBytes(testMark);
			if(tbs[0] == 0x55){
				SysEndian = Endian.BIG_ENDIAN;
			}else{
				SysEndian = Endian.LITTLE_ENDIAN;
			}
		}
		
		/// <summary>
		/// Returns the value's bytes in the requested order by reversing BitConverter's
		/// machine-order output when the two orders differ; e.g. 1 as big-endian on a little-endian
		/// machine gives 00 00 00 01.
		/// </summary>
		public static byte[] ConvertToByte(int v,Endian endian){
			byte[] tempSrc = BitConverter.GetBytes(v);
			if(endian != SysEndian){
				RevertByte(tempSrc);
			}
			return tempSrc;
		}
		
		public static byte[] ConvertToByte(short v,Endian endian){
			byte[] tempSrc = BitConverter.GetBytes(v);
			if(endian != SysEndian){
				RevertByte(tempSrc);
			}
			return tempSrc;
		}
		
		/// <summary>
		/// Reverses the first four bytes of src in place when the orders differ, so the caller's
		/// array is changed; the instance ReadInt passes readCache, which the next read overwrites
		/// anyway.
		/// </summary>
		public static int ReadInt(byte[] src,Endian endian){
			if(endian != SysEndian){
				RevertByte(src,0,4);
			}
			return BitConverter.ToInt32(src,0);
		}
		
		public static short ReadShort(byte[] src,Endian endian){
            if (endian != SysEndian)
            {
				RevertByte(src,0,2);
			}
			return BitConverter.ToInt16(src,0);
		}
		
		/// <summary>
		/// A negative count is replaced by the array length, so the default call reverses the whole
		/// array.
		/// </summary>
		public static void RevertByte(byte[] src,int offset = 0,int count = -1){
			if(count < 0){
				count = src.Length;
			}
			
			Array.Reverse(src,offset,count);
		}
		
		/// <summary>
		/// Puts a space before each byte, written as two uppercase hex digits; e.g. {0x0A, 0xFF}
		/// gives " 0A FF", and an empty range gives an empty string.
		/// </summary>
		public static string ConvertByteToHexString(byte[] src,int offset,int count){
			int curByte;
			string res = string.Empty;
			
			for(int idx = offset;idx < offset + count;idx ++){
				curByte = src[idx];
				res += string.Format(" {0:X2}",curByte);
			}
			return res;
		}
		
		public static string ConvertByteToString(byte[] src,int offset,int count)
		{
			string ret = Encoding.UTF8.GetString(src, offset, count);
			return ret;
		}
		#endregion
		
		#region Instance
		
		#region Constructor 
		
		public KByteStream(){
			Init(size);
		}
		
		public KByteStream(int cap){
			if(cap <= 0){
				cap = size;
			}
			Init(cap);
		}
		
		/// <summary>
		/// Takes a copy of the stream's full contents, since ToArray ignores Position, and marks
		/// all of it as already written.
		/// </summary>
		public KByteStream(MemoryStream mstream){
			//ms to byte[]
			int msLen = (int)mstream.Length;
			byte[] src = mstream.ToArray();
			
			Init(src);
		}
		
		public KByteStream(byte[] bytes){
			Init(bytes);
		}
		#endregion
		
		#region field 
		#region member 
		/// <summary>
		/// Unread bytes lie between readIdx and writeIdx; startIdx is only ever reset to 0, so
		/// compaction and reallocation copy from the array start.
		/// </summary>
		protected byte[] bits;
		protected int startIdx;
		protected int writeIdx;
		protected int readIdx;
		
		///////
		///		 test for overCap
		protected int _overCap = 2048;
		/// <summary>
		/// Growth step used by CheckCap; it doubles after each reallocation, and setting overCap
		/// resets it.
		/// </summary>
		protected int lastOverCap = 2048;
		/// <summary>
		/// Logical capacity, kept equal to bits.Length by Init and ResetSize.
		/// </summary>
		protected int size = 8192;
		protected Endian _endian = Endian.LITTLE_ENDIAN;
		/// <summary>
		/// Eight-byte scratch buffer shared by ReadByte, ReadInt and ReadShort, so each of those
		/// reads overwrites the previous result.
		/// </summary>
		protected byte[] readCache = new byte[8];
		/// <summary>
		/// This is a help method for test:
		/// We will auto overCap for ensure ByteStream size, 
		/// If we call CheckCap . and auto increase size area
		/// we can set a stepValue for overCap manaual for test
		/// </summary>
		/// <value>
		/// The over cap.
		/// </value>
		protected int overCap{
			get{
				return _overCap;
			}set{
				_overCap = lastOverCap = value;
			}
		}
		#endregion
		
		#region Method 
		
		static Endian SysEndian;
		
		#region copy 
		/// <summary>
		/// Return a new byte[] contains the Unread bytes.
		/// can be helpfull
		/// </summary>
		/// <returns>
		/// The unread bytes.
		/// </returns>
		public byte[] CopyUnReadBytes(){
			// Copies only the unread part and leaves the stream's indices unchanged.
			int len = writeIdx - readIdx;
			byte[] tarray = new byte[len];
			Array.Copy(bits,readIdx,tarray,0,len);
			return tarray;
		}
		
		/// <summary>
		/// Return a new byte[] contains the Written bytes STRAT ON startIndex
		/// DO NOT Attach to socket if you just want to get the Write byte!
		/// </summary>
		/// <returns>
		/// The written bytes.
		/// </returns>
		public byte[] CopyWritedBytes(){
			// Copies from index 0 up to writeIdx, so bytes that were already read are included.
			byte[] tarray = new byte[writeIdx];
			Array.Copy(bits,tarray,writeIdx);
			return tarray;
		}
		#endregion
		
        
		#region readableSize
		// the next read opreation start idx
		public int CurrentReadOffset{
			get{
				return readIdx;
			}
		}
		
		public int ReadableSize{
			get{
				return writeIdx - readIdx;
			}
		}
		/// <summary>
		/// Sets the read cursor directly; the caller must keep it within 0..writeIdx.
		/// </summary>
		public void SetReadStart(int n = 0){
			readIdx = n;
		}
		
		//just change readIdx as it read !
		public void ReadSkip(int n){
			InnerReadedN(n);
		}
		
		#region Simple Read
		public byte ReadByte()
		{
			InnerReadByte(readCache, 0, 1);
			
			return readCache[0];
		}

		/// <summary>
		/// Copies four bytes into readCache and then decodes them in this stream's Endian; e.g. 01
		/// 00 00 00 read as little-endian gives 1.
		/// </summary>
		public int ReadInt()
		{
			InnerReadByte(readCache,0, 4);
			return KByteStream.ReadInt(readCache, Endian);
		}

		public short ReadShort()
		{
			InnerReadByte(readCache, 0, 2);
			
			return KByteStream.ReadShort(readCache, Endian);
		}
		
		public string ReadString(int len = -1){
			return InnerReadString(len);
		}
		#endregion
		
		/// <summary>
		/// Reads byter from Stram.
		/// you must know how many bytes you want to read
		/// </summary>
		/// <param name="stream">
		/// A <see cref="KByteStream"/>
		/// </param>
		/// <param name="n">
		/// A <see cref="System.Int32"/>
		/// </param>
		public void ReadByteToStream(KByteStream stream,int n){
			// CheckCap may replace stream.bits, so des has to be fetched after it; the bytes land
			// at the target's write cursor, and WriteSkip then moves that cursor past them.
			stream.CheckCap(n);
			byte[] des = stream.bits;
			ReadByte(des,stream.writeIdx,n);
			stream.WriteSkip(n);
		}
		
		/// <summary>
		/// With a null dest and a positive count, a new array of offset+count bytes is allocated; a
		/// count of 0 or less means dest.Length bytes.
		/// </summary>
		public byte[] ReadByte(byte[] dest,int offset = 0,int count = -1)
		{
			if(dest == null){
				if(count <= 0) 
					return null;
				
				dest = new byte[count + offset];
			}
			
			if(count <= 0) count = dest.Length;
			
			InnerReadByte(dest, offset, count);
			return dest;
		}
		#endregion
		
        #region writeIdx
		/// <summary>
		/// Drops up to n of the most recently written bytes without going below readIdx, and
		/// returns how many were removed; e.g. readIdx 2, writeIdx 10, n 20 gives diffIdx
		/// max(-10,2)=2 and returns 8.
		/// </summary>
		public int DeleteBytes(int n){
			int diffIdx = writeIdx - n;
			//	diffIdx(else crash)
			diffIdx = Mathf.Max(diffIdx,readIdx);
			
			n = writeIdx - diffIdx;
			//begin overwrite
			writeIdx = diffIdx;
			
			return n;
		}
		
		/// <summary>
		/// Discards all data without clearing the array.
		/// </summary>
		public void Reset(){
			readIdx = writeIdx = 0;
		}

		//set the write index.
		//for some class like TokenPacket
		//need revert write.
		public void SetWriteStart(int n){
			writeIdx = n;
		}

		/// <summary>
		/// Reserves n bytes after ensuring capacity; the skipped bytes keep whatever the array
		/// already held.
		/// </summary>
		public void WriteSkip(int n){
			CheckCap(n);
			writeIdx += n;
		}

        #region write
        #region handy 
        public void Write(int v)
        {
            byte[] b = ConvertToByte(v, Endian);
            Write(b, 0);
        }

        public void Write(short s)
        {
			byte[] b = ConvertToByte(s, Endian);
            Write(b, 0);
        }

		/// <summary>
		/// Writes the UTF-8 bytes with no length prefix or terminator.
		/// </summary>
		public void Write(string s)
		{
			byte[] src = System.Text.Encoding.UTF8.GetBytes(s);
			Write(src, 0);
		}
		#endregion
		
		
		public void Write(byte[] src,int offset = 0,int len = -1){
			if(src == null) return;
			if(len < 0) len = src.Length;
            InnerWriteByte(src, offset, len);
		}
		
		/// <summary>
		/// With all set, copies from index 0 to bs.writeIdx, including bytes already read;
		/// otherwise only bs's unread range is copied. The indices of bs are not moved.
		/// </summary>
		public void Write(KByteStream bs,bool all = true){
			
			byte[] src = bs.bits;
			int offset = 0;
			int len = bs.writeIdx;
			
			if(!all){
				offset = bs.readIdx;
				len = bs.ReadableSize;
			}
			Write(src,offset,len);
		}
		public void Write(byte b){
			InnerWriteByte(b);
		}

		#endregion
		#endregion



		#region convert to string

		/// <summary>
		/// Decodes the unread bytes as UTF-8 without consuming them.
		/// </summary>
		public override string ToString(){
			return Encoding.UTF8.GetString(bits,readIdx,ReadableSize);
		}
		#endregion
		
		#region debug
		public void DebugPrint(){
			string bstr = KByteStream.ConvertByteToHexString(bits,startIdx,writeIdx - startIdx);
			
			KDebug.Log("KByteStream Debug Print: startIndex:{0} readIndex:{1} writeIndex:{2} SystemEndian:{3}\nHEX:\n{4}",
				startIdx,readIdx,writeIdx,SysEndian,bstr);
		}
		#endregion

		#region Inner ReAlloc
		/// <summary>
		/// Resets the byte order to little-endian and allocates a fresh array; setting overCap to
		/// size makes the first growth step equal to the initial capacity, e.g. 8192 grows to
		/// 16384.
		/// </summary>
		protected void Init(int size){
			Endian = Endian.LITTLE_ENDIAN;
			this.size = size;
			overCap = size;
			bits = new byte[size];
		}
		
		/// <summary>
		/// Uses src itself as the backing array, not a copy, and marks all of it as written so it
		/// can be read at once.
		/// </summary>
		protected void Init(byte[] src){
			size = src.Length;
			overCap = size;
			bits = src;
			writeIdx = size;
		}

		protected void InnerWriteByte(byte b){

			CheckCap(1);
			bits[writeIdx++] = b;
		}
		
		protected string InnerReadString(int len){
			if(len <= 0) len = ReadableSize;
			string r = Encoding.UTF8.GetString(bits,readIdx,len);
			InnerReadedN(len);
			return r;
		}
		
		/// <summary>
		/// The bytes are copied before InnerReadedN can reset the cursors.
		/// </summary>
		protected void InnerReadByte(byte[] dest,int offset,int count)
		{
			Array.Copy(bits,readIdx,dest,offset,count);
			InnerReadedN(count);
		}
		
		//just change readIdx as it read and CHECKOR READALL
		protected void InnerReadedN(int count){
			readIdx += count;
			if(readIdx == writeIdx){
				startIdx = 0;
				readIdx = 0;
				writeIdx = 0;
			}
		}

        /// <summary>
        /// Checks capacity once for the whole length, then writes each byte through Write(byte),
        /// which checks it again per byte.
        /// </summary>
        protected void InnerWriteByte(byte[] src, int offset, int len)
        {
            CheckCap(len);
            for(int idx = 0;idx < len;idx ++){
             	Write(src[idx +offset]);
            }
        }

		/// <summary>
		/// If the write would pass size but the live region plus need still fits, the live bytes
		/// move down to index 0. Otherwise size grows by lastOverCap, or by more when the need is
		/// larger, the step doubles, and the live bytes are copied into a new array. E.g. size
		/// 8192, step 8192, live 8000, need 500: size becomes 16384 and the next step is 16384.
		/// </summary>
		protected void CheckCap(int need){
			if(writeIdx + need > size){
				if(writeIdx - startIdx + need > size){
					
					int oldSize = size;
					
					size += lastOverCap;
					size = Math.Max(size, writeIdx - startIdx + need);

					// double per cap
					lastOverCap *= 2;

					KDebug.Log("KByteStream OverCap. oldSize:{0} new Size{1} nextIncrese:{2}",oldSize,size,lastOverCap);
					
					ResetSize(size);
					ResetIdx();
				}else{
					//need to Comb
					for(int idx = 0;idx < writeIdx - startIdx;idx ++){
						bits[idx] = bits[idx + startIdx];
					}
					
					ResetIdx();
				}
			}
		}
		
		protected void ResetSize(int size){
			this.size = size;
			byte[] newDest = new byte[size];
			Array.Copy(bits,startIdx,newDest,0,writeIdx - startIdx);
			bits = newDest;
		}
		/// <summary>
		/// Shifts both cursors down by startIdx so they match the compacted or reallocated array.
		/// </summary>
		protected void ResetIdx () {
			readIdx -= startIdx;
			writeIdx -= startIdx;
			startIdx = 0;
		}

		#endregion
		#endregion
		#endregion
		
		#region FIELD
        public Endian Endian{
            set
            {
                _endian = value;
            }
            get { return _endian; }
		}
        #endregion

        public byte[] BytesArray
        {
            get { return bits; }
        }
		#endregion
	}
}

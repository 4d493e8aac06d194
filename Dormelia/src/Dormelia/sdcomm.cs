using System;
using System.IO;
using System.Threading;


namespace Dormelia
{
	/// <summary>
	/// Dormelia communication class .Net C# version
	/// </summary>
	public class sdcomm : ttrbase
	{


		private const byte START_BYTE_CMD   =  0xF1;
		private const byte START_BYTE_RESP  =  0xF4;
		private const byte STOP_BYTE        =  0xF2;
		private const byte STUFF_BYTE       =  0xF3;

		private const byte CMD_WORKING	=	0;
		private const byte CMD_PING		=	1;
		private const byte CMD_IDENTIFY	=	2;
		private const byte CMD_PROPERTIES=	3;
		private const byte CMD_ANNOUNCE	=	4;
		private const byte CMD_LOCKED	=	5;
		private const byte CMD_PROTOCOL	=	6;



		// Structure for frame transmition and retreivel
		private  byte[]         LastFrame           = new byte[1];
		private byte []         rxbuffer            =new byte[1000];    // temp receive buffer
		private int             rxhead              = 0;
		private int             rxcount             = 0;
		private int				numretries			= 3;


		/// <summary>
		///  number of retries in communcation . Internal communitaction layer do no retry during communications
		///  TTR will automatically retry the command the
		///  number of times specified.
		/// </summary>
		public int NumRetries 
		{
			get
			{
				return numretries;
			}
			set
			{
				// Negative values are clamped to 0, which still gives one receive attempt.
				if(value <0)
					numretries = 0;
				else
					numretries = value;
			}
		}

		/// <summary>
		/// Work for version comparison defination
		/// </summary>
		[Serializable()]
		public class VersionInfo
		{
			/// <summary>
			/// Version Major field
			/// </summary>
			public int VersionMajor;
			/// <summary>
			/// Version Minor field
			/// </summary>
			public int VersionMinor;
			/// <summary>
			/// Versio Revision field 
			/// </summary>
			public int VersionRevision;
			/// <summary>
			/// Version Build field
			/// </summary>
			public int VersionBuild;
			/// <summary>
			/// IngnoreBuild field
			/// if true then build field is ignored as such for example 7.2.0.1 and 7.2.0.2 are equal
			/// when attempting comparison operations. Default is false.
			/// </summary>
			public bool IgnoreBuild;
			/// <summary>
			/// constructor witout build version field 
			/// Set Build version to 0 and dont consider build field in comparison operations
			/// </summary>
			/// <param name="Major">version Major number</param>
			/// <param name="Minor">version Minor number</param>
			/// <param name="Revision">version Revision number</param>
			public VersionInfo(int Major , int Minor ,int Revision)
			{
				SetVersion(Major,Minor,Revision,0);
				// Any comparison with this object skips the build field, whatever build the other
				// side has.
				IgnoreBuild = true;
			}
			/// <summary>
			/// complete version constructor
			/// </summary>
			/// <param name="Major">version Major number</param>
			/// <param name="Minor">version Minor number</param>
			/// <param name="Revision">version Revision number</param>
			/// <param name="Build">version Build number </param>
			public VersionInfo(int Major , int Minor ,int Revision , int Build)
			{
				SetVersion(Major,Minor,Revision,Build);
				IgnoreBuild = false;
			}
			/// <summary>
			/// Version constructor all version field set to 0
			/// </summary>
			public VersionInfo()
			{
				SetVersion(0,0,0,0);
				IgnoreBuild = false;
			}

			/// <summary>
			/// set version to complete version
			/// </summary>
			/// <param name="Major">version Major number</param>
			/// <param name="Minor">version Minor number</param>
			/// <param name="Revision">version Revision number</param>
			/// <param name="Build">version Build number </param>
			public void SetVersion(int Major , int Minor ,int Revision , int Build)
			{
				VersionMajor = Major;
				VersionMinor = Minor;
				VersionRevision = Revision;
				VersionBuild = Build;
			}
			private static bool comparequal(VersionInfo V1 , VersionInfo V2)
			{
				// A reference check comes first, so two nulls are equal and comparing with null
				// never reaches the field reads.
				if(object.ReferenceEquals(V1,V2))
					return true;
				if((object)V1 ==null || (object)V2 == null)
					return false;

				// Build numbers are compared only when neither side asked to ignore them. So a
				// 3-part version equals every build of the same major.minor.revision.
				bool ignorebuild = V1.IgnoreBuild || V2.IgnoreBuild;
				if (V1.VersionMajor != V2.VersionMajor)
					return false;
				if (V1.VersionMinor != V2.VersionMinor)
					return false;
				if (V1.VersionRevision != V2.VersionRevision)
					return false;
				if (!ignorebuild) 
					if (V1.VersionBuild != V2.VersionBuild)
						return false;
				return true;
			}
  
			/// <summary>
			/// operator == is used to determine if two VersionInfo objects are equal
			/// </summary>
			/// <param name="V1">VersionInfo object </param>
			/// <param name="V2">VersionInfo object </param>
			/// <returns></returns>
			public static bool operator ==(VersionInfo V1 , VersionInfo V2)
			{
				return comparequal(V1,V2);
			}

			/// <summary>
			/// operator != is used for object inequality check
			/// </summary>
			/// <param name="V1">VersionInfo object</param>
			/// <param name="V2">VersionInfo object</param>
			/// <returns></returns>
			public static bool operator !=(VersionInfo V1 , VersionInfo V2)
			{
				return !comparequal(V1,V2);
			}
  

			/// <summary>
			/// return true if version object V1 is greater than V2  else return false
			/// </summary>
			/// <param name="V1">VersionInfo object</param>
			/// <param name="V2">VersionInfo object</param>
			/// <returns></returns>
			public static bool operator > (VersionInfo V1 , VersionInfo V2)
			{
				// There is no null check here or in the less-than operator. A null operand throws,
				// and so do >= and <=.
				bool ignorebuild = V1.IgnoreBuild || V2.IgnoreBuild;
				if (V1.VersionMajor > V2.VersionMajor)
					return true;
				if (V1.VersionMajor < V2.VersionMajor)
					return false;
				if (V1.VersionMinor > V2.VersionMinor)
					return true;
				if (V1.VersionMinor < V2.VersionMinor)
					return false;
				if (V1.VersionRevision> V2.VersionRevision)
					return true;
				if (V1.VersionRevision < V2.VersionRevision)
					return false;
				if (!ignorebuild) 
				{
					if (V1.VersionBuild > V2.VersionBuild)
						return true;
					if (V1.VersionBuild < V2.VersionBuild)
						return false;
				}
				// Equal versions, or ones that differ only in an ignored build, are neither
				// greater nor less.
				return false;
			}

			/// <summary>
			/// returns true if version V1 is less than V2  false otherwise
			/// </summary>
			/// <param name="V1">VersionInfo object</param>
			/// <param name="V2">VersionInfo object</param>
			/// <returns></returns>
			public static bool operator < (VersionInfo V1 , VersionInfo V2)
			{
				bool ignorebuild = V1.IgnoreBuild || V2.IgnoreBuild;
				if (V1.VersionMajor < V2.VersionMajor)
					return true;
				if (V1.VersionMajor > V2.VersionMajor)
					return false;
				if (V1.VersionMinor < V2.VersionMinor)
					return true;
				if (V1.VersionMinor > V2.VersionMinor)
					return false;
				if (V1.VersionRevision< V2.VersionRevision)
					return true;
				if (V1.VersionRevision > V2.VersionRevision)
					return false;
				if (!ignorebuild) 
				{
					if (V1.VersionBuild < V2.VersionBuild)
						return true;
					if (V1.VersionBuild > V2.VersionBuild)
						return false;
				}
				return false;
			}
			/// <summary>
			/// returns true if version V1 is greater or equal than V2  false otherwise
			/// </summary>
			/// <param name="V1">VersionInfo object</param>
			/// <param name="V2">VersionInfo object</param>
			/// <returns></returns>
			public static bool operator >= (VersionInfo V1 , VersionInfo V2)
			{
				return (V1>V2) || (V1==V2);
			}
			/// <summary>
			/// returns true if version V1 is less or equal than V2 else false
			/// </summary>
			/// <param name="V1"></param>
			/// <param name="V2"></param>
			/// <returns></returns>
			public static bool operator <= (VersionInfo V1 , VersionInfo V2)
			{
				return (V1<V2) || (V1==V2);
			}
			/// <summary>
			/// Override for object Quality check
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj)
			{
				// A non-null object that is not a VersionInfo compares as null, so it is not
				// equal.
				if (obj == null )
					return false;
				else return (this == (obj as VersionInfo));
			}


			/// <summary>
			/// Override for object hash code representation
			/// </summary>
			/// <returns>return hash code for the object</returns>
			public override int GetHashCode()
			{
				// The build is left out because equality may ignore it, so two equal versions
				// always hash alike.
				return HashCode.Combine(VersionMajor, VersionMinor, VersionRevision);
			}
  
			/// <summary>
			/// Override for Version info string repesentation
			/// </summary>
			/// <returns></returns>

			public override string ToString()
			{
				String StringVer;
				StringVer  ="";
				StringVer +=  String.Format("VersionMajor    = {0}\n" , VersionMajor);
				StringVer +=  String.Format("VersionMinor    = {0}\n" , VersionMinor);
				StringVer +=  String.Format("VersionRevision = {0}\n" , VersionRevision);
				StringVer +=  String.Format("VersionBuild    = {0}\n" , VersionBuild);
				StringVer +=  String.Format("IgnoreBuild     = {0}\n" , IgnoreBuild);
				return StringVer;
			}
			/// <summary>
			/// Returns version fields in rerguler version string .
			/// </summary>
			/// <returns></returns>
			public string VersionString()
			{

				return String.Format("{0}.{1}.{2}.{3}" , VersionMajor , VersionMinor ,VersionRevision,VersionBuild);

			}



		}
		/// <summary>
		/// Device idetntify structure for GP1 /GP2
		/// </summary>
		[Serializable()]
			public class DeviceIdentify
			{
				/// <summary>
				/// 1 = GP1  , 2 = GP2 
				/// </summary>
				public int DeviceType;
				/// <summary>
				/// Device Hardware  Revision
				/// </summary>
				public int DeviceRevision;
				/// <summary>
				/// Firmware version
				/// </summary>
				public VersionInfo FirmwareVersion;



				/// <summary>
				/// Serial Number string  of the device
				/// </summary>
				public String SerialNumber;
				/// <summary>
				/// Raw data buffer ,user if needed 
				/// </summary>
				public byte [] Data;
				/// <summary>
				/// constructor - Inistializes all fileds
				/// </summary>
				public DeviceIdentify()
				{
					DeviceType = 0;
					DeviceRevision = 0;
					FirmwareVersion = new VersionInfo();
					SerialNumber= "";
				}
				/// <summary>
				/// over ridden method to represent this object in a string
				/// </summary>
				/// <returns></returns>
				public override String ToString()
				{
					String StringID;
					StringID  ="";
					StringID +=  String.Format("DeviceType     = {0} - {1}\n" , DeviceType  , DeviceTypeName());
					StringID +=  String.Format("DeviceRevision = {0}\n" , DeviceRevision);
					StringID +=  String.Format("FirmwareVersion = {0}\n" , FirmwareVersion.VersionString());
					StringID +=  String.Format("SerialNumber   = {0}\n", SerialNumber);
					return StringID;
				}
    
				/// <summary>
				/// asked by system to support serialisation
				/// </summary>
				/// <param name="stream">input stream</param>
				public void Serialize(Stream stream)
				{
					BinaryWriter bw = new BinaryWriter(stream);
					uint DEVID_SERIAL_VERSION = 0;

					// The layout version is written first. Deserialize accepts only 0, so any
					// change to the field order or widths below needs a new version value.
					bw.Write((ushort)DEVID_SERIAL_VERSION );
					bw.Write((ushort)DeviceType );
					// The version parts are narrowed to one byte and build to two, so values above
					// 255 or 65535 are silently truncated on write.
					bw.Write((byte)FirmwareVersion.VersionMajor);
					bw.Write((byte)FirmwareVersion.VersionMinor);
					bw.Write((byte)FirmwareVersion.VersionRevision);
					bw.Write((ushort)FirmwareVersion.VersionBuild );
					bw.Write((byte)DeviceRevision);
					bw.Write(SerialNumber);

					bw.Flush();
				}



				/// <summary>
				/// called by system for deserialisation
				/// </summary>
				/// <param name="stream">output stream</param>
				public void Deserialize(Stream stream)
				{
					BinaryReader br = new BinaryReader(stream);
					int SERIAL_VERSION = br.ReadUInt16();
					if (SERIAL_VERSION != 0 )
						throw new  TTR_Exception("Deserialize: Unsupported serial stream" ,TTR_Exception.ERR_UNSUPPORTED);

					// The read order and widths must match Serialize exactly. Major, minor and
					// revision read as 0–255 and build as 0–65535.
					DeviceType             = br.ReadUInt16();
					FirmwareVersion.VersionMajor = br.ReadByte();
					FirmwareVersion.VersionMinor = br.ReadByte();
					FirmwareVersion.VersionRevision = br.ReadByte();
					FirmwareVersion.VersionBuild = br.ReadUInt16();
					DeviceRevision         = br.ReadByte();
					SerialNumber           = br.ReadString();
  
				}

				/// <summary>
				/// Return a string repersenting the device type
				/// </summary>
				/// <returns></returns>
				public String DeviceTypeName() 
				{
					switch (DeviceType )
					{
						case 1 : return "Dormelia GP1" ; 
						case 2 : return "Dormelia GP2" ;
						default : return "Unknow Device";
					}
				}
    
				/// <summary>
				/// Internal method to store device identify data in Data member
				/// for future use if needed.
				/// </summary>
				/// <param name="data">buffer of byte</param>
				/// <param name="idx">index to data</param>
				/// <param name="count"> count starting index</param>
				public void StoreData(byte []data , int idx ,int count)
				{
					// The check allows idx+count to equal data.Length, which is an exact fit. A
					// negative idx or count is not caught here.
					if (data.Length - idx -count <0)
						throw new TTR_Exception("StoreData: Invalid Parameter data length" , TTR_Exception.ERR_INVALIDPARAMETER);
					Data = new byte [count];
					Array.Copy(data , idx , Data , 0 , count);

				}
  
				/// <summary>
				/// Parses the Idendify data
				/// </summary>
				/// <param name="data">indetify  command send from the GP1/GP2 device</param>
				public void ParseDeviceIdentify(byte[] data)
				{
					ParseDeviceIdentify(data , 0 );
				}
    
				/// <summary>
				/// Parses the Idendify data
				/// </summary>
				/// <param name="data">indetify  command send from the GP1/GP2 device</param>
				/// <param name="idx">index for the buffer</param>

				public void ParseDeviceIdentify(byte[] data, int idx)
				{
					int currindex = 0;
					// The identify record is a fixed 40 bytes: type(2), major, minor, revision,
					// build(2), hardware revision, then a 32-byte serial number. The buffer must
					// hold idx+40 bytes or StoreData throws.
					StoreData(data, idx , 40) ;

					DeviceType = ExtractU16(Data , currindex );
					currindex += 2;

					FirmwareVersion.VersionMajor = ExtractU8(Data , currindex );
					currindex +=1;
					FirmwareVersion.VersionMinor = ExtractU8(Data , currindex );
					currindex +=1;
					FirmwareVersion.VersionRevision = ExtractU8(Data , currindex );
					currindex +=1;
					FirmwareVersion.VersionBuild = ExtractU16(Data , currindex );
					currindex +=2;

					DeviceRevision =    ExtractU8(Data , currindex );
					currindex +=1;
					// The serial number is read from the caller's buffer at idx+8, the same bytes
					// as offset 8 of Data, and spans the remaining 32 bytes of the 40-byte record.
					SerialNumber =  ExtractString(data,idx+8, 32) ;
					currindex +=32;
				}
			}
		/// <summary>
		/// Identify the device once connect to the device
		/// identify will allow exract more information about the device
		/// </summary>
		/// <returns></returns>
		public virtual DeviceIdentify Identify()
		{
			byte[] Data = new byte[0] ;
			byte[] Resp = new byte[0] ;
  
			DeviceIdentify devid = new DeviceIdentify();

			if (! connected) 
				throw new ttrbase.TTR_Exception ("Identify: Device not connected" , ttrbase.TTR_Exception.ERR_NOTCONNECTED);
  
			ExecuteFunction(CMD_IDENTIFY , Data , ref Resp );
			hexprint(2,"Identify",Resp);
			// The reply must be exactly 40 bytes before it is parsed, which matches the fixed
			// record size parsing expects.
			if (Resp.Length != 40)
				throw new TTR_Exception("Identify: Invalid response length" , TTR_Exception.ERR_INVALIDRESPONSE);

			devid.ParseDeviceIdentify(Resp);

			return devid;
		}



		/// <summary>
		/// This function tests the protocol version after a connection has been established
		/// The will throw an exception of the connection protocol does not match the protocol in 
		/// the connected GP1/GP2 device
		/// </summary>
		/// <param name="Major"> Major version number returned from the GP1/GP2 device </param>
		/// <param name="Minor"> Minor version number returned from the GP1/GP2 device </param>
		public void Protocol(out int Major, out int Minor)
		{
			byte[] Data = new byte[0] ;
			byte[] Resp = new byte[0] ;
 
			if (! connected) 
				throw new ttrbase.TTR_Exception ("Protocol: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED );
  
			ExecuteFunction(CMD_PROTOCOL , Data , ref Resp );
			hexprint(2,"Protocol",Resp);

			// The reply carries exactly two bytes, major then minor. The values are only returned,
			// not compared against anything here.
			if (Resp.Length != 2)
				throw new TTR_Exception("Protocol: Invalid response length" , TTR_Exception.ERR_INVALIDRESPONSE );

  
			Major = Resp[0];
			Minor = Resp[1];
		}

		/// <summary>
		/// cause the GP1/GP2 device to unconditionally transmit response back to host. Typically
		/// used when there is a disruption in the communications link. 
		/// </summary>
		public void Annonunce()
		{
			byte[] Data = new byte[0] ;
			byte[] Resp = new byte[0] ;
  
			if (! connected) 
				throw new ttrbase.TTR_Exception ("Annonunce: Device not connected" , ttrbase.TTR_Exception.ERR_NOTCONNECTED);
  
			ExecuteFunction(CMD_ANNOUNCE , Data , ref Resp );
			hexprint(2,"Annonunce",Resp);
			// Announce must answer with an empty payload. Any data is treated as an invalid reply.
			if (Resp.Length != 0)
				throw new TTR_Exception("Annonunce: Invalid response length" , TTR_Exception.ERR_INVALIDRESPONSE );

		}

		/// <summary>
		/// Invokes the ping test once you are connected to the host
		/// </summary>
		public void Ping() 
		{
			if (! connected) 
				throw new ttrbase.TTR_Exception ("Ping: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED );
			// This ping sends no data and does not inspect the reply. Only the frame and
			// function-code checks in ExecuteFunction apply.
			ExecuteFunction(CMD_PING) ;
		}
		/// <summary>
		/// Invokes the ping test once you are connected to the host with user defined
		/// data.
		/// </summary>
		/// <param name="testdata">data to send to check for communication confidence</param>
		public void Ping(byte[] testdata) 
		{
			byte[] Resp = new byte[0] ;
			if (! connected) 
				throw new ttrbase.TTR_Exception ("Ping: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED );

			ExecuteFunction(CMD_PING , testdata ,ref Resp ) ;
			hexprint(2,"Ping",Resp);

			// The device must echo the test data back byte for byte, in length and content. A null
			// testdata throws before anything is sent.
			if (Resp.Length != testdata.Length	)
				throw new TTR_Exception("Ping: Response length did not match sent data length", TTR_Exception.ERR_INVALIDRESPONSE);

			for(int i = 0 ; i< testdata.Length ; i++)
			{
				if (Resp[i]!= testdata[i])
					throw new TTR_Exception("Ping: Response data did not match sent data", TTR_Exception.ERR_INVALIDRESPONSE);
			}
		}


		/// <summary>
		/// this command is used internally to send all command to the connected GP1/GP2 device
		/// </summary>
		/// <param name="function">functions that are defined for GP1/GP2</param>
		/// <param name="outpara">command from GP1/GP2 in response to the command</param>
		public void ExecuteFunction(byte function , ref byte [] outpara)
		{
			ExecuteFunction(function, new byte[0] ,ref outpara );
		}


		/// <summary>
		/// this command is used internally by all TTR commands to send the command to the GP1/GP2 device
		/// </summary>
		/// <param name="function"> Function codes that match the command to execute</param>
		/// <param name="inpara">
		 /// parameter or command to send depends on the function code </param>
		public void ExecuteFunction(byte function , byte []inpara )
		{
			byte [] outpara = new byte[0];
			ExecuteFunction(function, inpara ,ref outpara  );
		}

		/// <summary>
		/// this command is used internally by all TTR commands to send the command to the GP1/GP1 device
		/// </summary>
		/// <param name="function">Function codes that match the command to execute</param>
		public void ExecuteFunction(byte function)
		{
			byte [] outpara = new byte[0];
			ExecuteFunction(function, new byte[0]     ,ref outpara    );
		}
  
		
		
		/// <summary>
		///  this command is used internally by all TTR commands to send the command to the GP1/GP2 device
		/// </summary>
		/// <param name="function">function code to send to device</param>
		/// <param name="inpara">paramter or command buffer to send to device</param>
		/// <param name="outpara">output buffer from GP1/GP2 device from response</param>
		public void ExecuteFunction(byte function , byte []inpara , ref byte [] outpara )
		{
			// fill out buffer w/ header and parameters
			byte [] buffer = new byte [inpara.Length + 3] ;

			if (!connected) 
				throw new ttrbase.TTR_Exception("ExecuteFunction: Device not connected" , ttrbase.TTR_Exception.ERR_NOTCONNECTED ) ;

			// setup header    
			buffer[0]= function;
			// The parameter length goes big-endian into two header bytes, so payloads above 65535
			// bytes are cut to their low 16 bits.
			buffer[1] = (byte)(inpara.Length >>8);
			buffer[2] = (byte) (inpara.Length );

			// setup parameter and send command code
			Array.Copy(inpara , 0 , buffer , 3 , inpara.Length );

			SendCommand(buffer);

			// Receive Response
			ReceiveResponse(ref outpara);

			// The response has the same 3-byte header of function code and length. The length
			// field is not checked against the data that actually arrived.
			if (outpara.Length <3)
				throw new TTR_Exception("ExecuteFunction: Device Send Invalid Response(Short Frame)" , TTR_Exception.ERR_INVALIDRESPONSE );
			if (outpara[0] != function  )
				throw new TTR_Exception("ExecuteFunction: Device Send Invalid Response(function mismatch)" , TTR_Exception.ERR_INVALIDRESPONSE );

			// Strip Header 
			Array.Copy(outpara , 3  ,outpara , 0 , outpara.Length-3);
			Array.Resize(ref outpara , outpara.Length-3  );
    
		}

		/// <summary>
		///  This command is used internally to recevice a command from GP1/GP2 device
		/// </summary>
		/// <param name="Response">response code return from the GP1/GP2 device</param>
		public void ReceiveResponse( ref byte[] Response) 
		{
			// NumRetries is the total number of receive attempts, not extra ones. With 3 there are
			// three receives and two resends. With 0 or 1 there is a single receive and no resend.
			int numtries = numretries;
			int status = 0;
			if (! connected) 
				throw new ttrbase.TTR_Exception ("ReceiveResponse: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
			do 
			{
				status = ReceiveFrameWS(ref Response);
				if (status ==0 )   
				{
					break;
				}
				if( (--numtries) >0  ) 
				{
					// There is a pause of about a third of a second before each resend, so the
					// device can finish or drop the frame it was handling.
					Thread.Sleep(333);
					SendLastCommand();  // resend the last command and retry 
				}

			} while (numtries >0 ) ;
			// summorize the final status
			if (status != 0)
				throw new TTR_Exception("ReceiveResponse: Timeout waiting for response from device" , TTR_Exception.ERR_TIMEOUT );

		}

		// A wrapper around frame receive to mask the 
		// Working commands. 
		private int ReceiveFrameWS(ref byte[] Frame)
		{
			// incase if the device is sending working frame we need to 
			// keep going in this loop and not call the serial receive as that will
			// effect the retry operations
			int status = 0;

			bool working = true;
			// Working frames from a busy device are consumed here without counting as a failed
			// attempt, so a slow device does not use up retries. There is no limit on how many can
			// arrive.
			while (working)
			{
				status = ReceiveFrame(ref Frame);
				hexprint (2, "ReceiveFrameWS", Frame);
				if (status != 0)   // something goinging
				{
					return status;
				}
				// Frame[0] is the function code echoed by the device. A successful frame with no
				// data bytes at all would make this index throw.
				switch (Frame[0])
				{
						// working commands will be send by the device if it was busy doing something from last commands.
						// just wait until this is clear.
					case CMD_WORKING: 
						break;
						// device is locked cannot make any further communications , need to 
						// unlock with a valid password
					case CMD_LOCKED:
						throw new TTR_Exception("Device Locked, unlock with proper password" , TTR_Exception.ERR_LOCKED);
					default:
						working = false;
						break;
				}  // switch
			
			}  // while working

			return 0;
		}

		// Retrieves just one frame of response will unstuff as needed
		private int ReceiveFrame(ref byte[] Frame)
		{
			int idx; 
			bool start = false;
			bool oddstuff = false;
			int rxindex = 0;
			int rxsize = 1000;
			ushort checksum = 0;
  
			Frame = new byte[rxsize];
			while (true)
			{
				// flush residual
				idx = rxhead;
				// rxhead advances together with idx, so a frame returned mid-buffer leaves the
				// rest of the buffer for the next call, which resumes at rxhead.
				for (; idx < rxcount; idx++,rxhead++)
				{
					switch (rxbuffer[idx])
					{
						// A new start byte discards any partial frame: the write index, the
						// checksum and the stuff state are all reset, so no bytes of a broken
						// frame stay in front of the new one.
						case START_BYTE_RESP:
							start = true;
							oddstuff = false;
							checksum = 0;
							rxindex = 0;
							break;
						case STUFF_BYTE : 
							if (start)
							{
								// Two stuff bytes in a row cannot occur in a valid frame. A stuff
								// byte directly before the stop byte is also rejected, because no
								// data byte follows it to unstuff.
								if (oddstuff)
								{
									Frame = new byte[0];
									return 2;
								}
								else oddstuff = true;
							}
							else
								oddstuff = false;
							break;
						case STOP_BYTE:
							if (start)// frame complete
							{
								if (oddstuff)
								{
									Frame = new byte[0];
									return 2;
								}
								// The two bytes before the stop byte are the checksum, big-endian,
								// already added into the sum as data, so they are subtracted back
								// out first. If fewer than two data bytes arrived, the indices go
								// negative and the read throws.
								checksum -= (ushort)(Frame[rxindex-1]+Frame[rxindex-2]);
								if (checksum == (ushort)((Frame[rxindex-2]<<8 | Frame[rxindex-1])&0xffff))
								{
									Array.Resize(ref Frame,rxindex-2);   // discard checksum
									return 0;   // sucessful
								}
								else
								{
									Frame = new byte[0];
									return 2; //failure
								}
						
							}// -- if start
							else start = false;
							break;
						default:
							if (start)
							{
								// A raw byte of 0xF0 or above inside a frame that is not one of
								// the framing bytes can never come from the stuffing in StuffByte,
								// so the frame is rejected.
								if (rxbuffer[idx] >=0xF0)
								{
									Frame = new byte[0];
									return 2 ;
								}
								if (oddstuff)
								{
									// Stuffing sends a byte of 0xF0 or above as STUFF_BYTE then
									// its low nibble, so OR-ing 0xF0 back restores it. Example:
									// 0xF2 goes out as F3 02 and comes back as 0x02 | 0xF0 = 0xF2.
									Frame[rxindex] = (byte)(rxbuffer[idx] | 0xF0);
									oddstuff = false;
								}
								else Frame[rxindex] = rxbuffer[idx];
								checksum += (ushort)Frame[rxindex];
								rxindex++;

								// The output frame grows in steps of 1000, so a frame longer than
								// the initial size still fits.
								if (rxindex == rxsize)
								{
									rxsize += 1000;
									Array.Resize(ref Frame,rxsize);
								}


							}// if start
							break;
					} // switch
				}
				// Everything buffered has been consumed without completing a frame, so the buffer
				// is refilled from the start. The partial frame state (start, checksum, write
				// index) is kept across reads.
				rxcount = 0;
				rxhead = 0;
				rxcount = ReceiveData( rxbuffer );
				hexprint( 2 , "ReceiveFrame" , rxbuffer , rxcount );
				// Zero bytes read is treated as a timeout: return 1 so the caller resends and
				// retries. Checksum or stuffing errors return 2, and the caller retries those the
				// same way.
				if (rxcount  == 0)  // error cannot get byte
				{
					Frame = new byte[0];
					return 1 ;
				}
			}  // while 
		}

		/// <summary>
		///  Internal method to send command to the connected device
		/// </summary>
		/// <param name="Command"></param>
		public void SendCommand(byte[] Command)
		{
			SendCommand(Command, Command.Length);
		}

		/// <summary>
		///  Internal method to send command to the connected device
		/// </summary>
		/// <param name="Command"></param>
		/// <param name="size"></param>
		public void SendCommand(byte[] Command, int size)
		{
			int index = 0;
			ushort checksum = 0;
			byte sendbyte = 0;
    
			if (!connected)
				throw new ttrbase.TTR_Exception("SendCommand: Device not connected" , ttrbase.TTR_Exception.ERR_NOTCONNECTED );

  
			// The worst case is every byte stuffed to two bytes, command and checksum alike, plus
			// start and stop bytes: 2*size + 4 + 2. Example: a 3-byte header-only command
			// allocates 12 bytes, and the frame is trimmed to its real length afterwards.
			LastFrame = new byte[(size*2)+6];    // size is twice command length + header ,len,chksum
  
			LastFrame[index++] = START_BYTE_CMD ;
			for (int i=0; i<size; i++)  //
			{
				// The checksum is the 16-bit sum of the unstuffed command bytes, wrapping on
				// overflow. The receive side computes it the same way on unstuffed data.
				checksum +=Command[i];
				index += StuffByte (LastFrame , index , Command[i]);
			}
			// add checksum
			sendbyte = (byte)( checksum >>8 )    ;
			index += StuffByte (LastFrame , index , sendbyte );
			sendbyte = (byte)(checksum );
			index += StuffByte (LastFrame , index , sendbyte );
			LastFrame[index++] = STOP_BYTE;

			Array.Resize(ref LastFrame , index );
  

			// LastFrame keeps the whole stuffed frame so that a retry can resend it byte for byte
			// without rebuilding it.
			SendLastCommand();
		}

		// Used for frame stuffing . We need to stuff all bytes >= 0xF0
		private int StuffByte(byte[] Frame, int index, byte Data)
		{
			if (Data >= 0xF0)
			{
				Frame[index]  =STUFF_BYTE;
				Frame[index+1] = (byte)(Data &0xf);
				return 2;
			}
			else
			{
				Frame[index] = Data;
				return 1;
			}

		}


		private void SendLastCommand()
		{
			hexprint(2,"SendLastCommand",LastFrame);
			// Receive state is cleared before each transmit, so bytes left from an answer to an
			// earlier send cannot be parsed as the reply to this one.
			rxcount = 0;
			rxhead = 0;
			TransmittData(LastFrame);
		}



	}


}

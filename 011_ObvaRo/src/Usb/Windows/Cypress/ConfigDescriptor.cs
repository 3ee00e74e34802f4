/*
 * Parses a USB configuration descriptor read from the device into managed objects by laying
 * fixed-layout structs over the raw bytes. The configuration header is at offset 0 and the single
 * parsed interface descriptor follows it directly. Every remaining byte is treated as a run of
 * endpoint descriptors, and these become EndPoint objects collected into one Interface stored in
 * slot 0. EndPoint splits each endpoint address into a number and a direction, and maps bulk
 * endpoints onto the pipe numbers used by the firmware transfer code. The ToString methods chain
 * down through the interfaces and endpoints to give a readable dump.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObvaRo.USB.Windows.Cypress
{
	public class ConfigDescriptor
	{
		/// <summary>
		/// Pack=1 makes the struct exactly 7 bytes, the size of a USB endpoint descriptor, and the
		/// constructor divides the remaining byte count by that size to count endpoints.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct EndPointDescriptor {
			public byte length;
			public byte descriptorType;
			public byte number;
			public byte epType;
			public UInt16 maxPacketSize;
			public byte pollingInterval;
		}

		/// <summary>
		/// Only ever read through a pointer into the raw buffer, so just the field offsets matter:
		/// totalLen sits at even offset 2 and the rest are single bytes, matching the 9-byte
		/// configuration descriptor.
		/// </summary>
		public struct RawConfigDescriptor {
			public byte length;
			public byte descriptorType;
			public UInt16 totalLen;
			public byte noInterfaces;
			public byte interfaceNo;
			public byte configString;
			public byte attributes;
			public byte power;
		}

		/// <summary>
		/// Nine single-byte fields, so the layout matches the 9-byte USB interface descriptor with
		/// no padding.
		/// </summary>
		public struct RawInterfaceDescriptor {
			public byte length;
			public byte descriptorType;	
			public byte descNo;			
			public byte altSetting;		
			public byte noEndPoints;	
			public byte iClass;			
			public byte iSubClass;		
			public byte iSubSubClass;	
			public byte strIndex;		
		}

		/// <summary>
		/// Held in mA: the descriptor's power byte counts 2 mA units, so a raw value of 50 gives
		/// 100.
		/// </summary>
		protected int powerRequired;
		protected int noInterfaces;
		protected Interface[] interfaces;

		/// <summary>
		/// At present this constructor assumes full-speed device with one interface
		/// as this is all we currently have. It can be changed if we experience any other
		/// devices with differing characteristics. No guarantees it's currently working
		/// correctly w.r.t. endpoints though! 
		/// </summary>
		/// <param name="rawData">All the raw descriptor data from device.</param>
		public unsafe ConfigDescriptor(byte[] rawData)
		{
			// With null data every field keeps its default: 0 power, 0 interfaces and a null
			// interfaces array, which ToString allows for.
			if(rawData != null)
			{
				// USB descriptor type 2 is a configuration; the same variable is later set to 4
				// for the interface and 5 for each endpoint check.
				int HEADER_CHECK=2;
                int configDescritptorLength = 0;
				fixed(void* ptr_byte = &rawData[0])
				{
					RawConfigDescriptor * ptr = (RawConfigDescriptor*)ptr_byte;
					if(ptr->descriptorType != HEADER_CHECK) 
						throw new Exception("Data returned for config descriptor is not of correct type.");

					// The header's own length, not totalLen, gives the offset at which the
					// interface descriptor starts.
					configDescritptorLength = (int)ptr->length;
					noInterfaces = (int)ptr->noInterfaces;
					this.powerRequired = ((int)ptr->power)*2;
					// The array is sized from the descriptor's count, but only slot 0 is filled
					// below.
					interfaces = new Interface[this.noInterfaces];
				}

				fixed(void* ptr_byte = &rawData[configDescritptorLength])
				{
					RawInterfaceDescriptor * ptr = (RawInterfaceDescriptor*)ptr_byte;
					HEADER_CHECK = 4;
					if(ptr->descriptorType != HEADER_CHECK)
						throw new Exception("Data returned for interface descriptor is not of correct type.");

					int interfaceDescLength = (int)ptr->length;
					// Example: 46 bytes holding a 9-byte header, a 9-byte interface and four
					// endpoints give (46 - 18) / 7 = 4; integer division drops any leftover bytes.
					int numberOfEndPoints = (rawData.Length - (configDescritptorLength + interfaceDescLength))/ Marshal.SizeOf(typeof(EndPointDescriptor));
					EndPoint[] eps = new EndPoint[numberOfEndPoints];
					int endPointOffset = configDescritptorLength + interfaceDescLength;

					for(int i=0;i<numberOfEndPoints;i++)
					{
						fixed(void* ptr_byte2 = &rawData[endPointOffset])
						{
							EndPointDescriptor *ep_ptr = (EndPointDescriptor*)ptr_byte2;
							HEADER_CHECK = 5;
							if(ep_ptr->descriptorType != HEADER_CHECK)
								throw new Exception("Data returned for endpoint descriptor is not of correct type.");

							int length = (int)ep_ptr->length;
							int no = (int)ep_ptr->number;
							int epType = (int)ep_ptr->epType;
							int maxPacketSize = (int)ep_ptr->maxPacketSize;

							eps[i] = new EndPoint(no,epType,maxPacketSize);

							// The offset moves by each descriptor's own length field, while the
							// count above assumed 7 bytes per descriptor.
							endPointOffset += length;
						}
					}
					// All parsed endpoints are attached to the first interface.
					interfaces[0] = new Interface(numberOfEndPoints,eps);
				}
			}
		}

		public int PowerRequired
		{ 
			get { return this.powerRequired; }
		}
        
		public int NoInterfaces
		{ 
			get { return noInterfaces; }
		}

		public Interface[] Interfaces
		{ 
			get { return interfaces; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("  Power required (max): " + this.PowerRequired.ToString() + "mA\n");
			sb.Append("  No. of interfaces: " + this.NoInterfaces.ToString() + "\n");

			if(interfaces != null)
			{
				for(int i=0;i<interfaces.Length;i++)
					sb.Append("  Interface " + i.ToString() + ": " + interfaces[i].ToString() + "\n");
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Holds one interface's endpoints; ToString walks noEndPoints entries rather than the array
	/// length, so the two must agree.
	/// </summary>
	public struct Interface 
	{
		public int noEndPoints;
		public EndPoint[] endPoints;

		public Interface(int initNoEPs, EndPoint[] initEndPoints) 
		{
			this.noEndPoints = initNoEPs;
			this.endPoints = initEndPoints;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("No. of end points: " + this.noEndPoints.ToString() + "\n");
			if(endPoints != null)
			{
				for(int i=0;i<noEndPoints;i++)
					sb.Append( "   " + endPoints[i] + "\n");
			}
			return sb.ToString();
		}
	}

	public class EndPoint
	{
		public int pipeNo;
		public int number;

		/// <summary>
		/// Values 1 and 2; the constructor sets direction to one of them from bit 7 of the address.
		/// </summary>
		public enum EPDirection 
		{
			IN = 0x00000001,
			OUT = 0x00000002
		};
		public EPDirection direction;
		public int epType;		
		public int maxPacketSize;

		public EndPoint(int initEPNoDir, int initEpType, int initMaxPacketSize) 
		{
			// The low 7 bits are the endpoint number and bit 7 is the direction: 0x81 gives
			// endpoint 1 IN, and 0x01 gives endpoint 1 OUT.
			this.number = initEPNoDir & 0x7F;
			if((initEPNoDir & 0x80) == 0) 
				this.direction = EPDirection.OUT;
			else
				this.direction = EPDirection.IN;

			epType = initEpType;
			maxPacketSize = initMaxPacketSize;

			// Endpoint type 0 is control, type 2 is bulk.
			if(epType == 0) 
				this.pipeNo = -1; 
			else if(epType == 2)
			{
				// Bulk EP1 OUT becomes pipe 0 and bulk EP1–EP3 IN become pipes 1–3, the same
				// values as the Pipes enum; any other endpoint keeps pipeNo at its default of 0.
				if(this.direction == EPDirection.OUT && this.number == 1)
					this.pipeNo = 0;
				else if(this.direction == EPDirection.IN && this.number >= 1 && this.number <= 3)
					this.pipeNo = this.number;
			}
		}

		public override string ToString()
		{
			return "Pipe: " + this.pipeNo.ToString() +
					", EP no: " + this.number.ToString() + 
					", Direction: " + this.direction.ToString() +
					", Type: " + this.epType.ToString() +
					", Max pkt size: " + this.maxPacketSize.ToString();
		}
	}
}

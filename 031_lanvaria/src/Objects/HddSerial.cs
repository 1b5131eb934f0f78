/*
 * Reads the vendor, product, revision and serial number of a physical disk through Windows device
 * I/O control calls, and returns them as single strings or as labelled lists. Setting
 * DenyUseHDDAsHwBase to "1" switches every public getter off. Each public getter goes through
 * GetHDDProperties, which first picks a physical drive and then has internal_GetHDDProperties open
 * it and parse a storage device descriptor. The drive is either the main boot drive or the Nth
 * drive with a boot partition. To pick it, the code scans \\.\PHYSICALDRIVE0 to 99, reads each
 * drive's partition table to find boot-flagged partitions, and falls back to the drive that holds
 * the Windows system folder or to the first boot drive. The last drive name, the last properties
 * read and the boot drive count live in static fields that every caller in the process shares.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	/// <summary>
	/// Every member is static, so a value set by one call, such as the resolved drive name or the
	/// cached properties, is seen by every later call in the process.
	/// </summary>
	public class HddSerial
	{
		#region Private fields

		/// <summary>
		/// The starting value is overwritten by every GetHDDProperties call, so this field holds
		/// the last drive that was resolved, not a fixed drive.
		/// </summary>
		private static string DRIVE_NAME = @"\\.\PHYSICALDRIVE0";

		#endregion
		
		#region Private Constructor
		
		/// <summary>
		/// Private and empty, so the class is used only through its static members and is never
		/// instantiated.
		/// </summary>
		private HddSerial()
		{}
		
		#endregion

		#region Public methods

		/// <summary>
		/// Returns list of HDD serial number properties based on method <see cref="GetHDDProperties(ref string, ref string, ref string, ref string)"/>.
		/// This methods ignore empty properties and add only nonempty to the resulting list.
		/// </summary>
		/// <returns>array list</returns>
		static public ArrayList GetListOfHDDProperties()
		{
			// The match is exact, so only the string "1" disables the disk; "true" or " 1" does
			// not. A disabled disk gives an empty list, not null.
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return new ArrayList();

			// serial property list
			ArrayList resList = new ArrayList();
			
			// get HDD serial number properties
			AddHDDPropertyToList( resList );

			return resList;
		}

		/// <summary>
		/// The index counts, from zero, the drives that have a boot partition, in physical drive
		/// number order. If no drive matches, every property is blank, so the list comes back
		/// empty.
		/// </summary>
		public static ArrayList GetListOfHDDProperties(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return new ArrayList();
			// serial property list
			ArrayList resList = new ArrayList();

			// get HDD serial number properties
			AddHDDPropertyToList(index, resList);

			return resList;
		}

		/// <summary>
		/// Returns list of HDD serial number properties based on method <see cref="GetHDDProperties(ref string, ref string, ref string, ref string)"/>.
		/// Note that it format every returned property value adding propnames to them.
		/// This means that empty properties will have "PROPNAME = " format.
		/// </summary>
		/// <returns>array list</returns>
		static public ArrayList GetListOfHDDPropertiesAll()
		{
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return new ArrayList();
			// serial property list
			ArrayList resList = new ArrayList();
			
			// get HDD serial number properties
			AddHDDPropertyToListAll( resList );
			return resList;
		}

		/// <summary>
		/// Returns list of HDD serial number properties based on method <see cref="GetHDDProperties(ref string, ref string, ref string, ref string)"/>.
		/// Note that it format every returned property value adding propnames to them.
		/// This means that empty properties will have "PROPNAME = " format.
		/// </summary>
		/// <returns>array list</returns>
		static public ArrayList GetListOfHDDPropertiesAll(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return new ArrayList();
			// serial property list
			ArrayList resList = new ArrayList();

			// get HDD serial number properties
			AddHDDPropertyToListAll(index, resList);
			return resList;
		}

		/// <summary>
		/// Returns an empty string both when the disk is disabled by configuration and when the
		/// device does not report a serial number, so callers cannot tell those cases apart.
		/// </summary>
		static public string GetHDDSerial()
		{
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return "";

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			return serialNumber;
		}

		/// <summary>
		/// Returns an empty string when there are fewer than index + 1 boot drives, because
		/// GetHDDProperties(int, ...) then blanks every output without opening a device.
		/// </summary>
		public static string GetHDDSerial(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return "";
			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			return serialNumber;
		}

		/// <summary>
		/// Each single-value getter repeats the whole drive scan and device query. Reading all four
		/// values this way costs four scans, while one list call needs only one.
		/// </summary>
		static public string GetHDDVendor()
		{
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return "";

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			return vendorID;
		}

		public static string GetHDDVendor(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return "";
			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			return vendorID;
		}


		static public string GetHDDProduct()
		{
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return "";

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			return productID;
		}

		public static string GetHDDProduct(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return "";
			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			return productID;
		}

		static public string GetHDDRevision()
		{
			if( AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1" )
				return "";

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			return revision;
		}

		public static string GetHDDRevision(int index)
		{
			if (AppConfiguration.AppSettings["DenyUseHDDAsHwBase"] == "1")
				return "";
			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			return revision;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Clears the caller's list and then adds only the properties that are not empty, so it
		/// ends with 0 to 4 entries. For example, if only the revision is blank, the list holds
		/// VendorID, ProductID and Serial number.
		/// </summary>
		private static void AddHDDPropertyToList( System.Collections.ArrayList list )
		{
			// clear result list
			list.Clear();

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			// add vendorID ?
			if( vendorID != string.Empty )
				list.Add( "VendorID: " + vendorID );
			// add rpoductID ?
			if( productID != string.Empty )
				list.Add( "ProductID: " + productID );
			// add revision ?
			if( revision != string.Empty )
				list.Add( "Revision: " + revision );
			// add serialNumber ?
			if( serialNumber != string.Empty )
				list.Add( "Serial number: " + serialNumber );
		}

		private static void AddHDDPropertyToList(int index, System.Collections.ArrayList list)
		{
			// clear result list
			list.Clear();

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			// add vendorID ?
			if (vendorID != string.Empty)
				list.Add("VendorID: " + vendorID);
			// add rpoductID ?
			if (productID != string.Empty)
				list.Add("ProductID: " + productID);
			// add revision ?
			if (revision != string.Empty)
				list.Add("Revision: " + revision);
			// add serialNumber ?
			if (serialNumber != string.Empty)
				list.Add("Serial number: " + serialNumber);
		}

		/// <summary>
		/// Unlike AddHDDPropertyToList, it always adds exactly four entries in a fixed order, using
		/// " = " labels, even when a value is empty.
		/// </summary>
		private static void AddHDDPropertyToListAll( System.Collections.ArrayList list )
		{
			// clear result list
			list.Clear();

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties( ref vendorID, ref productID, ref revision, ref serialNumber );

			// add vendorID
			list.Add( "VendorID = " + vendorID );
			// add rpoductID
			list.Add( "ProductID = " + productID );
			// add revision
			list.Add( "Revision = " + revision );
			// add serialNumber
			list.Add( "Serial number = " + serialNumber );
		}

		private static void AddHDDPropertyToListAll(int index, System.Collections.ArrayList list)
		{
			// clear result list
			list.Clear();

			string vendorID = string.Empty;
			string productID = string.Empty;
			string revision = string.Empty;
			string serialNumber = string.Empty;

			// get properties
			GetHDDProperties(index, ref vendorID, ref productID, ref revision, ref serialNumber);

			// add vendorID
			list.Add("VendorID = " + vendorID);
			// add rpoductID
			list.Add("ProductID = " + productID);
			// add revision
			list.Add("Revision = " + revision);
			// add serialNumber
			list.Add("Serial number = " + serialNumber);
		}

		/// <summary>
		/// Returns HDD common properties of the main boot drive.
		/// If exactly one drive has a boot partition, that drive is used; otherwise the drive holding the Windows system folder.
		/// </summary>
		/// <param name="vendorID">
		/// Parameter where the HDD vendor ID value will be returned
		/// </param>
		/// <param name="productID">
		/// Parameter where the HDD product ID will be returned
		/// </param>
		/// <param name="revision">
		/// Parameter where the HDD revision will be returned
		/// </param>
		/// <param name="serialNumber">
		/// Parameter where the HDD serial number will be returned
		/// </param>
		private static void GetHDDProperties( ref string vendorID, ref string productID, ref string revision, ref string serialNumber )
		{				

			// The main boot drive is found again by a full scan on every call; only the resulting
			// name is stored in the shared field.
			DRIVE_NAME = GetMainBootDrive();

			internal_GetHDDProperties(DRIVE_NAME, ref vendorID, ref productID, ref revision, ref serialNumber);
		}
		private static void GetHDDProperties(int index, ref string vendorID, ref string productID, ref string revision, ref string serialNumber)
		{
			// An empty name means no boot drive exists at that position, so the outputs are
			// cleared and no device is opened.
			DRIVE_NAME = GetIndexedBootDrive(index);
			if (DRIVE_NAME == "")
			{
				vendorID = "";
				productID = "";
				revision = "";
				serialNumber = "";
				return;
			}
			else
				internal_GetHDDProperties(DRIVE_NAME, ref vendorID, ref productID, ref revision, ref serialNumber);

		}

		private static void internal_GetHDDProperties(string drivename, ref string vendorID, ref string productID, ref string revision, ref string serialNumber)
		{
			// If a previous query stored any non-empty value, the outputs are preset from that
			// cache. These cached values are what the caller gets back when the drive cannot be
			// opened below.
			if (m_Vendor != string.Empty || m_Product != string.Empty || m_Revision != string.Empty || m_Serial != string.Empty)
			{
				vendorID = m_Vendor;
				productID = m_Product;
				revision = m_Revision;
				serialNumber = m_Serial;
			}
			// Opens the drive for reading while sharing read and write, so other handles that are
			// already open on the disk do not block the open.
			IntPtr ptrDrive = API.CreateFile(drivename, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);
			if (ptrDrive != (IntPtr)API.INVALID_HANDLE_VALUE)
			{
				try
				{

					// Builds a standard query for the device property and copies it into unmanaged
					// memory so DeviceIoControl can read it.
					API.STORAGE_PROPERTY_QUERY query = new API.STORAGE_PROPERTY_QUERY();
					query.PropertyId = API.STORAGE_PROPERTY_ID.StorageDeviceProperty;
					query.QueryType = API.STORAGE_QUERY_TYPE.PropertyStandardQuery;
					int querySize = Marshal.SizeOf(typeof(API.STORAGE_PROPERTY_QUERY));
					IntPtr ptrQuery = Marshal.AllocHGlobal(querySize);
					Marshal.StructureToPtr(query, ptrQuery, true);
					// The reply goes into a fixed 1024-byte buffer; a descriptor larger than that
					// is cut off by the device call.
					IntPtr ptrResult = Marshal.AllocHGlobal(1024);
					int iBytesReturned;
					// Zeroed first, so a failed query reads zero offsets and leaves every property empty.
					Marshal.Copy(new byte[1024], 0, ptrResult, 1024);
					API.DeviceIoControl(ptrDrive, API.IOCTL_STORAGE_QUERY_PROPERTY, ptrQuery, querySize, ptrResult, 1024, out iBytesReturned, IntPtr.Zero);
					// The descriptor's offset fields are byte positions counted from the start of
					// ptrResult. An offset of zero means the device did not report that property,
					// so it stays empty.
					API.STORAGE_DEVICE_DESCRIPTOR driveDescriptor = (API.STORAGE_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(ptrResult, typeof(API.STORAGE_DEVICE_DESCRIPTOR));
					vendorID = string.Empty;
					if (driveDescriptor.VendorIdOffset > 0)
						try
						{
							// Reads a null-terminated ANSI string at the offset. Any marshalling
							// error is swallowed and leaves the property empty.
							vendorID = Marshal.PtrToStringAnsi(new IntPtr(ptrResult.ToInt64() + driveDescriptor.VendorIdOffset));
						}
						catch { }
					productID = string.Empty;
					if (driveDescriptor.ProductIdOffset > 0)
						try
						{
							productID = Marshal.PtrToStringAnsi(new IntPtr(ptrResult.ToInt64() + driveDescriptor.ProductIdOffset));
						}
						catch { }
					revision = string.Empty;
					if (driveDescriptor.ProductRevisionOffset > 0)
						try
						{
							revision = Marshal.PtrToStringAnsi(new IntPtr(ptrResult.ToInt64() + driveDescriptor.ProductRevisionOffset));
						}
						catch { }
					serialNumber = string.Empty;
					if (driveDescriptor.SerialNumberOffset > 0)
						try
						{
							serialNumber = Marshal.PtrToStringAnsi(new IntPtr(ptrResult.ToInt64() + driveDescriptor.SerialNumberOffset));
						}
						catch { }
					// Both buffers are freed only after every string has been copied into managed
					// memory.
					Marshal.FreeHGlobal(ptrResult);
					Marshal.FreeHGlobal(ptrQuery);
					// Stores the values just read as the cache that the check at the top of this
					// method uses on later calls.
					m_Vendor = vendorID;
					m_Product = productID;
					m_Revision = revision;
					m_Serial = serialNumber;
				}
				finally
				{
					// The finally block closes the drive handle even when marshalling inside the
					// try throws.
					API.CloseHandle(ptrDrive);
				}
			}
		}

		/// <summary>
		/// Counts the drives that have at least one boot-flagged partition. If exactly one drive
		/// qualifies it is returned; otherwise the drive holding the Windows system folder is used.
		/// </summary>
		public static string GetMainBootDrive()
		{
			string bootDrive = @"\\.\PHYSICALDRIVE0";
			int intErrorCounter = 0;
			int iBootPartitionCount = 0;
			// Drive numbers 0 to 99 are tried. Numbers that cannot be opened are skipped and do
			// not count toward the error limit.
			for (int i = 0; i < 100; i++)
			{
				string drivename = string.Format(@"\\.\PHYSICALDRIVE{0}", i);
				IntPtr hDrive = API.CreateFile(drivename, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);

				if (hDrive != (IntPtr)API.INVALID_HANDLE_VALUE)
				{
					try
					{
						try
						{
							IntPtr ptr = Marshal.AllocHGlobal(1024);
							int iBytesReturned;
							bool result = API.DeviceIoControl(hDrive, API.IOCTL_DISK_GET_DRIVE_LAYOUT, IntPtr.Zero, 0, ptr, 1024, out iBytesReturned, IntPtr.Zero);
							if (!result)
							{
								intErrorCounter++;
								// Only drives that open but fail the layout query count here, and
								// the counter resets after any success. For example, if drives 3
								// to 8 all fail, the sixth failure, at drive 8, stops the scan.
								if (intErrorCounter > 5)
									break;
								// The continue is inside the try, so the finally block still
								// closes this drive's handle.
								continue;
							}
							intErrorCounter = 0;
							API.DRIVE_LAYOUT_INFORMATION driveLayout = (API.DRIVE_LAYOUT_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.DRIVE_LAYOUT_INFORMATION));

							// Skips the first 8 bytes, the layout header read just above, so that
							// ptr points at the first partition entry.
							ptr = new IntPtr(ptr.ToInt64() + 8);
							for (int j = 0; j < driveLayout.PartitionCount; j++)
							{
								API.PARTITION_INFORMATION partition = (API.PARTITION_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.PARTITION_INFORMATION));
								if (partition.BootIndicator == 1)
								{
									iBootPartitionCount++;
									bootDrive = drivename;
									// The break stops at the first boot partition, so each drive
									// adds at most one to the count.
									break;
								}
								// The step is the returned size without the header, divided evenly
								// among the entries. For example, 136 bytes returned for 4
								// partitions gives a step of (136 - 8) / 4 = 32 bytes. A partition
								// count of 0 skips the loop, so no division by zero occurs.
								ptr = new IntPtr(ptr.ToInt64() + (iBytesReturned - 8) / driveLayout.PartitionCount);
							}
						}
						catch (Exception e)
						{
							Log.Write(e.ToString());
						}
					}
					finally
					{
						API.CloseHandle(hDrive);
					}
				}
			}
			try
			{

				// A count of 0 or of 2 or more goes to GetWindowsDrive. Any exception on that path
				// falls back to GetFirstBootDrive.
				if (iBootPartitionCount == 1)
					return bootDrive;
				else
					return GetWindowsDrive();

			}
			catch { return GetFirstBootDrive(); }
		}
		/// <summary>
		/// Returns the lowest-numbered drive with a boot-flagged partition. When the scan finds
		/// none, or stops early after repeated layout failures, it returns \\.\PHYSICALDRIVE0.
		/// </summary>
		public static string GetFirstBootDrive()
		{
			string bootDrive = @"\\.\PHYSICALDRIVE0";
			int intErrorCounter = 0;
			for (int i = 0; i < 100; i++)
			{
				string drivename = string.Format(@"\\.\PHYSICALDRIVE{0}", i);
				IntPtr hDrive = API.CreateFile(drivename, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);

				if (hDrive != (IntPtr)API.INVALID_HANDLE_VALUE)
				{
					try
					{
						try
						{
							IntPtr ptr = Marshal.AllocHGlobal(1024);
							int iBytesReturned;
							bool result = API.DeviceIoControl(hDrive, API.IOCTL_DISK_GET_DRIVE_LAYOUT, IntPtr.Zero, 0, ptr, 1024, out iBytesReturned, IntPtr.Zero);
							if (!result)
							{
								intErrorCounter++;
								if (intErrorCounter > 5)
									break;
								continue;
							}
							intErrorCounter = 0;
							API.DRIVE_LAYOUT_INFORMATION driveLayout = (API.DRIVE_LAYOUT_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.DRIVE_LAYOUT_INFORMATION));

							ptr = new IntPtr(ptr.ToInt64() + 8);
							for (int j = 0; j < driveLayout.PartitionCount; j++)
							{
								API.PARTITION_INFORMATION partition = (API.PARTITION_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.PARTITION_INFORMATION));
								if (partition.BootIndicator == 1)
								{
									bootDrive = drivename;
									return bootDrive;
								}
								ptr = new IntPtr(ptr.ToInt64() + (iBytesReturned - 8) / driveLayout.PartitionCount);
							}
						}
						catch (Exception e)
						{
							Log.Write(e.ToString());
						}
					}
					finally
					{
						API.CloseHandle(hDrive);
					}
				}
			}
			return bootDrive;
		}
		/// <summary>
		/// Returns the name of the drive at a zero-based position among the drives that have a boot
		/// partition. For example, if drives 0 and 2 have boot partitions, index 1 gives
		/// \\.\PHYSICALDRIVE2.
		/// </summary>
		public static string GetIndexedBootDrive(int index)
		{
			int intErrorCounter = 0;
			int bootDrivesCount = 0;
			for (int i = 0; i < 100; i++)
			{
				string drivename = string.Format(@"\\.\PHYSICALDRIVE{0}", i);
				IntPtr hDrive = API.CreateFile(drivename, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);

				if (hDrive != (IntPtr)API.INVALID_HANDLE_VALUE)
				{
					try
					{
						try
						{
							IntPtr ptr = Marshal.AllocHGlobal(1024);
							int iBytesReturned;
							bool result = API.DeviceIoControl(hDrive, API.IOCTL_DISK_GET_DRIVE_LAYOUT, IntPtr.Zero, 0, ptr, 1024, out iBytesReturned, IntPtr.Zero);
							if (!result)
							{
								intErrorCounter++;
								if (intErrorCounter > 5)
									break;
								continue;
							}
							intErrorCounter = 0;
							API.DRIVE_LAYOUT_INFORMATION driveLayout = (API.DRIVE_LAYOUT_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.DRIVE_LAYOUT_INFORMATION));

							ptr = new IntPtr(ptr.ToInt64() + 8);
							for (int j = 0; j < driveLayout.PartitionCount; j++)
							{
								API.PARTITION_INFORMATION partition = (API.PARTITION_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.PARTITION_INFORMATION));
								if (partition.BootIndicator == 1)
								{
									// A drive that matches but is not yet at the requested
									// position only raises the count. The break then moves on to
									// the next drive, so each drive takes a single position.
									if (bootDrivesCount == index)
										return drivename;
									else
										bootDrivesCount++;

									break;
								}
								ptr = new IntPtr(ptr.ToInt64() + (iBytesReturned - 8) / driveLayout.PartitionCount);
							}
						}
						catch (Exception e)
						{
							Log.Write(e.ToString());
						}
					}
					finally
					{
						API.CloseHandle(hDrive);
					}
				}
			}
			// An empty string tells GetHDDProperties(int, ...) that no drive exists at this index.
			return "";
		}
		/// <summary>
		/// Maps the volume that holds the system folder to its physical disk number, and uses
		/// GetFirstBootDrive whenever that mapping or the disk check fails.
		/// </summary>
		public static string GetWindowsDrive()//System drive, may be differ from bootable 
		{
			string pathRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
			// Only the drive letter is kept. For example, a root of "C:\" becomes the volume path
			// \\.\C:.
			string drvLetter = pathRoot.Substring(0, 1);
			string driveName = string.Format(@"\\.\{0}:", drvLetter);
			long DiskNumber = -1;
			IntPtr driveH = API.CreateFile(driveName, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);
			if (driveH != (IntPtr)API.INVALID_HANDLE_VALUE)
			{
				try
				{
					try
					{
						IntPtr ptr = Marshal.AllocHGlobal(1024);
						int iBytesReturned;
						API.DeviceIoControl(driveH, API.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0, ptr, 1024, out iBytesReturned, IntPtr.Zero);
						// The reply starts with a 32-bit count of extents. Only the first extent
						// is read, at 4 bytes in, so a volume spread over several disks maps to
						// the disk of its first extent.
						int res = Marshal.ReadInt32(ptr);
						if (res > 0)
						{
							IntPtr diskExtOffsetPtr = new IntPtr(ptr.ToInt64() + 4);
							API.DISK_EXTENT diskExtent = (API.DISK_EXTENT)Marshal.PtrToStructure(diskExtOffsetPtr, typeof(API.DISK_EXTENT));
							DiskNumber = diskExtent.DiskNumber;
						}
					}
					catch (Exception e)
					{
						Log.Write(e.ToString());
					}
				}
				finally
				{
					API.CloseHandle(driveH);
				}
			}
			try
			{
				// DiskNumber is still -1 when the volume could not be opened, the query threw, or
				// no extents were reported.
				if (DiskNumber < 0)
					return GetFirstBootDrive();
				string driveName2 = string.Format(@"\\.\PHYSICALDRIVE{0}", DiskNumber);
				// Opens the physical drive only to confirm that it exists and is accessible, then
				// closes the handle at once.
				IntPtr driveH2 = API.CreateFile(driveName2, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);
				if (driveH2 != (IntPtr)API.INVALID_HANDLE_VALUE)
					API.CloseHandle(driveH2);
				else return GetFirstBootDrive();
				return driveName2;
			}
			catch { return GetFirstBootDrive(); }
		}
		/// <summary>
		/// Unlike the scans in GetMainBootDrive, this loop has no break after a match. It counts
		/// every boot-flagged partition, so a drive with two such partitions adds 2 here.
		/// </summary>
		public static int GetBootDriveCount()
		{
			int intErrorCounter = 0;
			int iBootPartitionCount = 0;
			for (int i = 0; i < 100; i++)
			{
				string drivename = string.Format(@"\\.\PHYSICALDRIVE{0}", i);
				IntPtr hDrive = API.CreateFile(drivename, API.GENERIC_READ, API.FILE_SHARE_READ | API.FILE_SHARE_WRITE, IntPtr.Zero, API.OPEN_EXISTING, 0, IntPtr.Zero);

				if (hDrive != (IntPtr)API.INVALID_HANDLE_VALUE)
				{
					try
					{
						try
						{
							IntPtr ptr = Marshal.AllocHGlobal(1024);
							int iBytesReturned;
							bool result = API.DeviceIoControl(hDrive, API.IOCTL_DISK_GET_DRIVE_LAYOUT, IntPtr.Zero, 0, ptr, 1024, out iBytesReturned, IntPtr.Zero);
							if (!result)
							{
								intErrorCounter++;
								if (intErrorCounter > 5)
									break;
								continue;
							}
							intErrorCounter = 0;
							API.DRIVE_LAYOUT_INFORMATION driveLayout = (API.DRIVE_LAYOUT_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.DRIVE_LAYOUT_INFORMATION));

							ptr = new IntPtr(ptr.ToInt64() + 8);
							for (int j = 0; j < driveLayout.PartitionCount; j++)
							{
								API.PARTITION_INFORMATION partition = (API.PARTITION_INFORMATION)Marshal.PtrToStructure(ptr, typeof(API.PARTITION_INFORMATION));
								if (partition.BootIndicator == 1)
									iBootPartitionCount++;
								ptr = new IntPtr(ptr.ToInt64() + (iBytesReturned - 8) / driveLayout.PartitionCount);
							}
						}
						catch (Exception e)
						{
							Log.Write(e.ToString());
						}
					}
					finally
					{
						API.CloseHandle(hDrive);
					}
				}
			}
			return iBootPartitionCount;
		}
		/// <summary>
		/// A value of -1 means the count has not been computed yet, since a real count is never
		/// negative.
		/// </summary>
		static int m_CurrentDriveCount = -1;
		public static int GetBootDriveCountCached()
		{
			if (m_CurrentDriveCount >= 0)
				return m_CurrentDriveCount;
			else
			{
				// Computed on the first call only. Later calls return the stored value, so drives
				// added or changed afterwards are not reflected.
				m_CurrentDriveCount = GetBootDriveCount();
				return m_CurrentDriveCount;
			}
		}
		#endregion
		/// <summary>
		/// Hold the properties from the last successful device query. They are shared by the
		/// indexed and main-drive paths alike, whichever drive that query read.
		/// </summary>
		private static string m_Vendor = string.Empty;
		private static string m_Product = string.Empty;
		private static string m_Revision = string.Empty;
		private static string m_Serial = string.Empty;
	}

}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.Devices
{
	/// <summary>
	/// This is a class that holds criteria for a user or another API to fetch criteria.
	/// 
	/// Usage:
	/// 
	/// var filter = new DeviceCollectionFilter();
	/// filter.AddDevice("Device #1");
	/// filter.AddDevice("Device #2");
	/// 
	/// var doesIt = filter.DoesMeetDevice("Device #3");      // False
	/// var doesIt = filter.DoesMeetDevice("Device #1");      // True
	/// 
	/// </summary>
	public class DeviceCollectionFilter
	{
		/// <summary>
		/// These variables are critieria for a search.
		/// </summary>
		private List<string> _deviceKeys;
		private string _memoryMap;
		private customizerLib.CVersion _memMapVersionCutoff;

		public DeviceCollectionFilter()
		{


		}

		/// <summary>
		/// A null argument becomes a null list entry, not an absent criterion.
		/// </summary>
		public DeviceCollectionFilter(string deviceKey)
		{
			_deviceKeys = new List<string>(1) { deviceKey };
		}

		public DeviceCollectionFilter(List<string> deviceKeys)
		{
			// A null or empty list leaves _deviceKeys null, which means no device criterion, so
			// every device matches. The list is kept as given, so the caller's later changes alter
			// the filter.
			if (deviceKeys != null && deviceKeys.Count() > 0)
			{
				_deviceKeys = deviceKeys;
			}
		}

		/// <summary>
		/// True if this filter doesn't have any criteria.
		/// </summary>
		public bool IsEmpty()
		{
			bool retVal = false;

			if ((_deviceKeys == null) &&
				 (_memoryMap == null) &&
				 (_memMapVersionCutoff == null))
			{
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// Duplicate keys are accepted.
		/// </summary>
		public void AddDevice(string deviceKey)
		{
			if (_deviceKeys == null)
			{
				_deviceKeys = new List<string>(1);
			}

			_deviceKeys.Add(deviceKey);
		}

		public void SetMemoryMapVersionCutoff(string memoryMap, customizerLib.CVersion memoryMapVersion)
		{
			if (memoryMap == null) { throw new ArgumentNullException("memoryMap"); }
			if (memoryMapVersion == null) { throw new ArgumentNullException("memoryMapVersion"); }

			_memoryMap = memoryMap;
			_memMapVersionCutoff = memoryMapVersion;
		}

		public void SetMemoryMap(string memoryMap)
		{
			if (memoryMap == null) { throw new ArgumentNullException("MemoryMap cannot be null."); }

			_memoryMap = memoryMap;
			// Setting only a memory map drops any earlier version cutoff.
			_memMapVersionCutoff = null; //not required.
		}

		public bool DoesMeetDevice(string deviceKey)
		{
			bool retVal = false;

			if (_deviceKeys == null)
			{
				retVal = true; //The filter doesn't have this criterion.
			}
			else
			{
				foreach (var cur in _deviceKeys)
				{
					// Keys are compared with string ==, which is ordinal and case-sensitive.
					if (cur == deviceKey)
						retVal = true;
				}
			}
			return retVal;
		}

		public bool DoesMeetAnyDevice(List<string> deviceKeys)
		{
			bool retVal = false;

			// An empty input list returns false, even when the filter has no device criterion.
			foreach (var cur in deviceKeys)
			{
				retVal = DoesMeetDevice(cur);
				if (retVal)
					break;
			}

			return retVal;
		}

		public List<string> FilterDevices(List<string> deviceKeys)
		{
			List<string> retVal;
			if (_deviceKeys == null)
			{
				//This filter has no preference.
				//So return the original list.
				retVal = deviceKeys;
			}
			else
			{
				retVal = new List<string>();

				foreach (var cur in deviceKeys)
				{
					if (DoesMeetDevice(cur))
					{
						retVal.Add(cur);
					}
				}
			}

			return retVal;
		}

		public bool DoesMeetMemoryMap(string memoryMap, customizerLib.CVersion memoryMapVersion)
		{
			return DoesMeetMemoryMap(memoryMap, memoryMapVersion != null ? new List<customizerLib.CVersion>() { memoryMapVersion } : null);
		}

		public bool DoesMeetMemoryMap(string memoryMap, List<customizerLib.CVersion> memoryMapVersions)
		{
			if (memoryMap == null) { throw new ArgumentNullException("memoryMap"); }
			// A null version list means no version is known and passes the version check. An empty
			// list is rejected instead.
			if (memoryMapVersions != null && memoryMapVersions.Count == 0) { throw new ArgumentException("Cannot be a empty collection.", "memoryMapVersions"); }

			bool retVal = false;

			if (_memoryMap == null && _memMapVersionCutoff == null)
			{
				//The filter doesn't have any preference for memory maps.
				retVal = true;
			}
			// I can get to this point only if I have a non-null memory map.
			// Now test the the filter memory map with the incoming one.
			else if (memoryMap == _memoryMap)
			{
				// I match on the non-null imemory map
				if (_memMapVersionCutoff == null || memoryMapVersions == null)
				{
					// The filter doesn't have a memory map version preference.
					// Or the incoming doesn't have a memory map version.
					retVal = true;
				}
				else
				{
					// The filter has a version imemory map version and an incoming one.
					// Check that any one of the incoming is satisfied by the filter map version.
					foreach (var cur in memoryMapVersions)
					{
						// One qualifying version is enough. With a cutoff of 2.0, the versions
						// {1.5, 2.1} pass because 2.1 is at least 2.0.
						if (cur.IsEqualToOrGreaterThan(_memMapVersionCutoff))
						{
							retVal = true;
							break;
						}
					}
				}
			}

			return retVal;
		}
	}
}

using System.Globalization;

namespace Eldenix.utils
{
	public static class CountryNameDecoder
	{
		public static string getName(string _code)
		{
			if (_code == "" || _code == "NA")
			{
				return "Unknown";
			}
			if (_code == "UK")
			{
				_code = "GB";
			}
			else if (_code == "USA")
			{
				_code = "US";
			}
			else if (_code == "CY")
			{
				return "Cyprus";
			}
			else if (_code == "GH")
			{
				return "Ghana";
			}
			else if (_code == "KS")
			{
				return "Unknown";
			}
			else if (_code == "UG")
			{
				return "Uganda";
			}
			else if (_code == "MD")
			{
				return "Moldova";
			}
			
			try
			{
				RegionInfo info = new RegionInfo(_code);
				
				return info.DisplayName;
			}
			catch
			{
			}
			
			
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures);
			
			foreach (CultureInfo culture in cultures)
			{
				if (culture.LCID != 127)
				{
					RegionInfo info = new RegionInfo(culture.LCID);
					
					if (info.TwoLetterISORegionName == _code)
					{
						return info.DisplayName;
					}
				}
			}
			
			
			return _code;
		}
	}
}

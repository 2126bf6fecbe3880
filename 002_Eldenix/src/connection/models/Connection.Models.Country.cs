/*
 * Holds one country's code, priority, type and server list, and remembers which server was
 * selected for it. Available countries sort their servers by ascending priority and put
 * Server.AUTO first, while the static AUTO entry stands for automatic country choice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media.Imaging;
using Eldenix.Preferences;
using Eldenix.Utils;

namespace Eldenix.Connection.Models
{
	public class Country
	{
		/// <summary>
		/// AUTO_CODE is a const, so it can be used here even though it is declared below.
		/// </summary>
		public static readonly Country AUTO = new Country(AUTO_CODE, CountryTypes.AUTO);

		public const string AUTO_CODE = "AUTO";

		public readonly string code;

		public readonly int priority;

		public readonly CountryTypes type;

		public readonly List<Server> servers;

		private Server selectedServer = Server.AUTO;

		public Server getSelectedServer
		{
			get
			{
				return this.selectedServer;
			}
		}

		public Server getBestServer
		{
			get
			{
				// Keeps the server with the smallest positive priority; zero or negative
				// priorities are skipped, the earlier server wins a tie, and null comes back if
				// none qualifies.
				Server result = null;
				int maxPriority = int.MaxValue;
				
				foreach (Server server in this.servers)
				{
					if (server.priority > 0 && server.priority < maxPriority)
					{
						maxPriority = server.priority;
						result = server;
					}
				}
				
				return result;
			}
		}

		public BitmapImage getFlag
		{
			get
			{
				return ResourceLoader.loadResFlag(this.code);
			}
		}

		public string getName
		{
			get
			{
				if (this.type == CountryTypes.AUTO)
				{
					return Lang.current.auto;
				}
				return Eldenix.utils.CountryNameDecoder.getName(this.code);
			}
		}

		private static int compareByPriority(Server s1, Server s2)
		{
			return s1.priority - s2.priority;
		}

		public Country(string _code, string _priority, List<Server> _servers)
		{
			this.code = _code.ToUpper();
			this.priority = int.MaxValue;
			// When parsing fails TryParse writes 0, so "abc" gives priority 0 rather than
			// int.MaxValue.
			int.TryParse(_priority, out this.priority);
			this.type = CountryTypes.AVAILABLE;
			this.servers = _servers;
			// Sorts the caller's own list in place; Server.AUTO is inserted only after sorting, so
			// it always stays at index 0.
			this.servers.Sort(Country.compareByPriority);
			this.servers.Insert(0, Server.AUTO);
		}

		public Country(string _code, CountryTypes _type = CountryTypes.UNAVAILABLE)
		{
			// This constructor leaves servers null, so getBestServer would throw for such
			// countries.
			this.code = _code.ToUpper();
			this.priority = int.MaxValue;
			this.type = _type;
		}

		public void selectServer(Server _server)
		{
			this.selectedServer = _server;
		}
	}
}

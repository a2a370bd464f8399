/*
 * Drives Wi-Fi through netsh and reads its standard output. connect_by_no_encryption writes a WLAN
 * profile XML, adds it and connects. The queries turn "wlan show interfaces" into one key/value
 * set per interface and match on state, SSID or physical address. Every match compares against the
 * literal field names and values that netsh prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace IC_Link
{
	/// <summary>
	/// Wi-Fi calls, made through netsh and read from its output.
	/// </summary>
	public static class WifiHelper
	{
		/// <summary>
		/// Every profile element is created in this XML namespace.
		/// </summary>
		private static readonly XNamespace profileNamespace_ = "http://www.microsoft.com/networking/WLAN/profile/v1";

		/// <summary>
		/// Writes the WLAN profile of ssid to "folder\Wi-Fi-ssid.xml" (the name that netsh export
		/// gives), adds it and connects; true when netsh reports the request completed.
		/// </summary>
		public static bool connect_by_no_encryption( string ssid , string key , string folder , string authentication , string encryption )
		{
			// The profile names the network after ssid, connects automatically, and stores key as
			// an unprotected pass phrase. authentication and encryption are copied in as given,
			// for example WPAPSK and AES.
			XElement profile = new XElement( profileNamespace_ + "WLANProfile" ,
				new XElement( profileNamespace_ + "name" , ssid ) ,
				new XElement( profileNamespace_ + "SSIDConfig" ,
					new XElement( profileNamespace_ + "SSID" , new XElement( profileNamespace_ + "name" , ssid ) ) ) ,
				new XElement( profileNamespace_ + "connectionType" , "ESS" ) ,
				new XElement( profileNamespace_ + "connectionMode" , "auto" ) ,
				new XElement( profileNamespace_ + "MSM" ,
					new XElement( profileNamespace_ + "security" ,
						new XElement( profileNamespace_ + "authEncryption" ,
							new XElement( profileNamespace_ + "authentication" , authentication ) ,
							new XElement( profileNamespace_ + "encryption" , encryption ) ,
							new XElement( profileNamespace_ + "useOneX" , "false" ) ) ,
						new XElement( profileNamespace_ + "sharedKey" ,
							new XElement( profileNamespace_ + "keyType" , "passPhrase" ) ,
							new XElement( profileNamespace_ + "protected" , "false" ) ,
							new XElement( profileNamespace_ + "keyMaterial" , key ) ) ) ) );
			// ssid goes into the file name unchanged, and Save overwrites any file of that name.
			string profilePath = Path.Combine( folder , string.Format( "Wi-Fi-{0}.xml" , ssid ) );
			profile.Save( profilePath );

			return connect_by_profile_and_ssid( ssid , profilePath );
		}

		public static bool connect_by_profile_and_ssid( string ssid , string profilePath )
		{
			// The add result is not read; success is judged only from the connect output.
			run_netsh( string.Format( "wlan add profile filename=\"{0}\"" , profilePath ) );
			// string.Contains is ordinal and case-sensitive, so only this exact phrase counts as
			// success.
			return run_netsh( string.Format( "wlan connect name=\"{0}\"" , ssid ) ).Contains( "completed successfully" );
		}

		public static void dump_profile( string ssid , string folder )
		{
			// key=clear makes netsh write the key in readable form into the exported profile file.
			run_netsh( string.Format( "wlan export profile name=\"{0}\" folder=\"{1}\" key=clear" , ssid , folder ) );
		}

		public static bool check_connected_with_specific_ssid( string ssid )
		{
			return find_connected_interface( ssid ) != null;
		}

		public static string get_mac_address_for_specific_connected_ssid( string ssid )
		{
			Dictionary<string, string> wlan = find_connected_interface( ssid );
			// The result is empty when no interface is connected to ssid.
			return wlan == null ? string.Empty : get_value( wlan , "Physical address" );
		}

		/// <summary>
		/// ip is left as it was when the interface or its gateway is not found.
		/// </summary>
		public static void get_gate_way_ip( string physicalAddress , ref string ip )
		{
			// Only the first interface whose physical address matches, ignoring case, is used. Its
			// Name is then passed to the IPv4 config query.
			foreach( Dictionary<string, string> wlan in show_interfaces() ) {
				if( string.Compare( get_value( wlan , "Physical address" ) , physicalAddress , StringComparison.OrdinalIgnoreCase ) != 0 )
					continue;

				string config = run_netsh( string.Format( "interface ipv4 show config name=\"{0}\"" , get_value( wlan , "Name" ) ) );
				string gateway = get_value( parse_fields( config ) , "Default Gateway" );
				if( gateway.Length > 0 )
					ip = gateway;
				return;
			}
		}

		private static Dictionary<string, string> find_connected_interface( string ssid )
		{
			foreach( Dictionary<string, string> wlan in show_interfaces() ) {
				// Both comparisons are exact and case-sensitive. The state must read "connected"
				// and the SSID must equal ssid character for character.
				if( get_value( wlan , "State" ) == "connected" && get_value( wlan , "SSID" ) == ssid )
					return wlan;
			}
			return null;
		}

		/// <summary>
		/// One set of fields per interface; each interface's block starts at its Name line.
		/// </summary>
		private static List<Dictionary<string, string>> show_interfaces()
		{
			List<Dictionary<string, string>> interfaces = new List<Dictionary<string, string>>();
			// Lines are walked in order, and a line with a Name key starts a new set that later
			// lines fill. Fields before the first Name are dropped, and a repeated key keeps its
			// last value.
			foreach( string line in run_netsh( "wlan show interfaces" ).Split( '\n' ) ) {
				Dictionary<string, string> field = parse_fields( line );
				if( field.ContainsKey( "Name" ) )
					interfaces.Add( new Dictionary<string, string>() );
				if( interfaces.Count > 0 ) {
					foreach( KeyValuePair<string, string> pair in field )
						interfaces[interfaces.Count - 1][pair.Key] = pair.Value;
				}
			}
			return interfaces;
		}

		/// <summary>
		/// Reads "Key : value" lines; the key ends at the first colon.
		/// </summary>
		private static Dictionary<string, string> parse_fields( string text )
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach( string line in text.Split( '\n' ) ) {
				// colon > 0 skips lines with no colon or a leading colon. Everything after the
				// first colon is the value, later colons included, and Trim also removes the '\r'
				// that splitting on '\n' leaves behind.
				int colon = line.IndexOf( ':' );
				if( colon > 0 )
					fields[line.Substring( 0 , colon ).Trim()] = line.Substring( colon + 1 ).Trim();
			}
			return fields;
		}

		private static string get_value( Dictionary<string, string> fields , string key )
		{
			string value;
			return fields.TryGetValue( key , out value ) ? value : string.Empty;
		}

		private static string run_netsh( string arguments )
		{
			ProcessStartInfo info = new ProcessStartInfo( "netsh" , arguments );
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.CreateNoWindow = true;
			// Standard output is read to its end before WaitForExit, so the call blocks until
			// netsh finishes. Standard error is not redirected and is not part of the result.
			using( Process process = Process.Start( info ) ) {
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}

/*
 * Holds one device's in and out signal levels for ports 0 to 16 and converts them to and from text
 * separated by semicolons. The text is the device id followed by triples of port, in level and out
 * level. Parse fills a new instance from such text, and ToString writes all 17 ports back in the
 * same form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class DeviceSignalData
	{
		public DeviceSignalData( string deviceId )
		{
			DeviceId = deviceId;
		}
		
		public string DeviceId { get; set; }

		public IReadOnlyList<PortSignal> PortSignals => _portSignals;
		public void SetPortSignal( int port, PortSignal signal )
		{
			_portSignals[ port ] = signal;
		}

		public static DeviceSignalData Parse( string str )
		{
			if ( string.IsNullOrEmpty( str ) )
			{
				throw new ArgumentNullException( nameof( str ) );
			}
			var items = str.Split( new[] { ';' } );
			if ( items.Length == 0 )
			{
				throw new FormatException( "Некорректный вид строки с сигналами устройства - нет ;" );
			}
			// After the id the items must form whole triples. "dev1;0;-10.5;-12" has 4 items and
			// (4-1)%3 is 0, while "dev1;0;-10.5" is rejected. A bare id is accepted and leaves
			// every port empty.
			if ( items.Length > 1 && ( items.Length - 1 ) % 3 != 0 )
			{
				throw new FormatException( "Некорректный вид строки с сигналами устройства - число элементов не совпадает с ожидаемым" );
			}

			var result = new DeviceSignalData( items[ 0 ] );
			for ( var i = 1; i < items.Length; i += 3 )
			{
				var port = int.Parse( items[ i ] );
				// The port must index the fixed 17-entry array. A repeated port keeps the last
				// triple parsed.
				if ( port < 0 || port >= result.PortSignals.Count )
				{
					throw new FormatException( "Некорректный вид строки с сигналами устройства - номер порта вне допустимого диапазона" );
				}
				var inSignal = ParseDouble( items[ i + 1 ] );
				var outSignal = ParseDouble( items[ i + 2 ] );

				result.SetPortSignal( port, new PortSignal( inSignal, outSignal ) );
			}

			return result;
		}

		private static double? ParseDouble( string str )
		{
			// An empty field means no signal, so "dev1;3;;-5" gives port 3 a null in level and an
			// out level of -5. The invariant culture requires a dot as the decimal separator.
			return string.IsNullOrEmpty( str ) ? (double?)null : double.Parse( str, CultureInfo.InvariantCulture );
		}


		public override string ToString()
		{
			var items = new List<string>
			{
				DeviceId
			};
			items.AddRange( PortSignals.Select( ( s, index ) => $"{index};{s}" ) );
			return string.Join( ";", items );
		}

		public override bool Equals( object obj )
		{
			var model = obj as DeviceSignalData;
			return model != null &&
			       DeviceId == model.DeviceId &&
			       PortSignals.SequenceEqual( model.PortSignals );
		}

		/// <summary>
		/// Hashing only DeviceId still agrees with Equals, because equal instances have equal ids.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = -1813409259;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode( DeviceId );
			return hashCode;
		}


		private readonly PortSignal[] _portSignals = new PortSignal[ 16 + 1 ];

		public struct PortSignal
		{
			public PortSignal( double? inSignal, double? outSignal )
			{
				InSignal = inSignal;
				OutSignal = outSignal;
			}

			public double? InSignal { get; }
			public double? OutSignal { get; }

			public override string ToString()
			{
				// Rounds each level to one decimal and writes a null level as an empty field,
				// which Parse reads back as null.
				return string.Format( CultureInfo.InvariantCulture, "{0:0.0};{1:0.0}", InSignal, OutSignal );
			}
		}
	}
}

/*
 * Stores one seat booking as plain fields, each exposed through a property that returns and stores
 * its value unchanged, without validation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelteVia {
	public class SeatBooking {
		private string seatCode;
		private string building;
		private int floor;
		private string coordinate;
		private string begin;
		private string end;
		private string employee;
		private bool selected;
		public string SeatCode {
			get {
				return this.seatCode;
			}
			set {
				this.seatCode = value;
			}
		}
		public string Building {
			get {
				return this.building;
			}
			set {
				this.building = value;
			}
		}
		/// <summary>
		/// Floor is the only numeric field and reads 0 until set.
		/// </summary>
		public int Floor {
			get {
				return this.floor;
			}
			set {
				this.floor = value;
			}
		}
		public string Coordinate {
			get {
				return this.coordinate;
			}
			set {
				this.coordinate = value;
			}
		}
		/// <summary>
		/// Begin and End stay raw strings; nothing here parses them or checks their order.
		/// </summary>
		public string Begin {
			get {
				return this.begin;
			}
			set {
				this.begin = value;
			}
		}
		public string End {
			get {
				return this.end;
			}
			set {
				this.end = value;
			}
		}
		public string Employee {
			get {
				return this.employee;
			}
			set {
				this.employee = value;
			}
		}
		/// <summary>
		/// Defaults to false; setting it touches no other field.
		/// </summary>
		public bool Selected {
			get {
				return this.selected;
			}
			set {
				this.selected = value;
			}
		}
    }
}

/*
 * Maps two SQL Server tables, dbo.tbl_data and dbo.tbl_running_param, onto LINQ to SQL entity
 * classes. Their attributes tell the data context which column backs each property and which
 * private field stores it. Both classes follow one pattern: each setter compares the new value
 * with the stored one. Only when they differ does it raise PropertyChanging, write the field, then
 * raise PropertyChanged with the property's name. LINQ to SQL listens to these events to learn
 * that a tracked row has changed, so the next SubmitChanges writes an update for it. Warning 1591,
 * for missing XML comments on public members, is suppressed up to the restore at the end.
 */
#pragma warning disable 1591

namespace VELNONIA.OzDCU
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Each row is keyed by its acquisition time alone. It holds six Binary image columns, three
	/// energy floats sharing the 266/289/316 suffixes, seven more floats and one integer. Every
	/// column is declared NOT NULL.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.tbl_data")]
	public class tbl_data : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every instance and every property, so PropertyChanging handlers receive an
		/// empty property name and cannot tell which column is about to change. Change tracking
		/// only needs to know that the entity as a whole is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Each backing field is named in its column's Storage setting, so LINQ to SQL writes the
		/// field directly when loading rows and does not go through the setters or raise their
		/// events. Renaming a field means updating that string too.
		/// </summary>
		private System.DateTime _acquiredAt;
		
		private System.Data.Linq.Binary _ch_266;
		
		private System.Data.Linq.Binary _ch_289;
		
		private System.Data.Linq.Binary _ch_316;
		
		private System.Data.Linq.Binary _photon_266;
		
		private System.Data.Linq.Binary _photon_289;
		
		private System.Data.Linq.Binary _photon_316;
		
		private float _energy_266;
		
		private float _energy_289;
		
		private float _energy_316;
		
		private float _latitude;
		
		private float _longitude;
		
		private float _altitude;
		
		private float _temperature;
		
		private float _humidity;
		
		private float _atomPressure;
		
		private float _resolution;
		
		private int _acc_count;

        /// <summary>
        /// Both events are null until something subscribes; a DataContext tracking an instance of
        /// this class hooks into them.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
		
        public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Leaves every field at its default: DateTime.MinValue for the key, null for the Binary
		/// fields and zero for the numbers. A new row therefore needs its Binary columns set before
		/// insert, because they are mapped as not nullable.
		/// </summary>
		public tbl_data()
		{
		}
		
		/// <summary>
		/// IsPrimaryKey makes acquiredAt the identity the data context uses to track objects and to
		/// build update and delete WHERE clauses. Two rows acquired at the same DateTime cannot
		/// both be stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acquiredAt", DbType="DateTime NOT NULL", IsPrimaryKey=true)]
		public System.DateTime acquiredAt
		{
			get
			{
				return this._acquiredAt;
			}
			set
			{
				// The inequality test suppresses events when the same value is assigned: setting
				// 12:00:00 over 12:00:00 raises nothing and does not mark the row as changed.
				if ((this._acquiredAt != value))
				{
                    // PropertyChanging must fire before the field is written so a listener can
                    // still read the old value. Reversing the order would hand it the new value as
                    // if it were the original.
                    this.SendPropertyChanging();
					this._acquiredAt = value;
					// The string must equal the property name exactly, or listeners that match on
					// it, such as data bindings, miss the change.
					this.SendPropertyChanged("acquiredAt");
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never leaves this image column out of the optimistic-concurrency comparison
		/// when an update or delete is submitted. SQL Server cannot compare image values in a WHERE
		/// clause, so including them there is not possible.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ch_266", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary ch_266
		{
			get
			{
				return this._ch_266;
			}
			set
			{
				// Uses the != operator of System.Data.Linq.Binary, which compares byte contents,
				// so assigning a different Binary object with identical bytes raises no events.
				if ((this._ch_266 != value))
				{
                    this.SendPropertyChanging();
					this._ch_266 = value;
					this.SendPropertyChanged("ch_266");
				}
			}
		}
		
		/// <summary>
		/// Same mapping as ch_266; the six Binary columns differ only in column name and backing
		/// field.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ch_289", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary ch_289
		{
			get
			{
				return this._ch_289;
			}
			set
			{
				if ((this._ch_289 != value))
				{
					this.SendPropertyChanging();
					this._ch_289 = value;
					this.SendPropertyChanged("ch_289");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ch_316", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary ch_316
		{
			get
			{
				return this._ch_316;
			}
			set
			{
				if ((this._ch_316 != value))
				{
					this.SendPropertyChanging();
					this._ch_316 = value;
					this.SendPropertyChanged("ch_316");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false matches the NOT NULL in DbType, but the setter itself accepts null
		/// without any check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_photon_266", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary photon_266
		{
			get
			{
				return this._photon_266;
			}
			set
			{
				if ((this._photon_266 != value))
				{
					this.SendPropertyChanging();
					this._photon_266 = value;
					this.SendPropertyChanged("photon_266");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_photon_289", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary photon_289
		{
			get
			{
				return this._photon_289;
			}
			set
			{
				if ((this._photon_289 != value))
				{
					this.SendPropertyChanging();
					this._photon_289 = value;
					this.SendPropertyChanged("photon_289");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_photon_316", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary photon_316
		{
			get
			{
				return this._photon_316;
			}
			set
			{
				if ((this._photon_316 != value))
				{
					this.SendPropertyChanging();
					this._photon_316 = value;
					this.SendPropertyChanged("photon_316");
				}
			}
		}
		
		/// <summary>
		/// The != test on float means assigning NaN over NaN still counts as a change and raises
		/// both events, because NaN never equals itself.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_energy_266", DbType="Float NOT NULL")]
		public float energy_266
		{
			get
			{
				return this._energy_266;
			}
			set
			{
				if ((this._energy_266 != value))
				{
					this.SendPropertyChanging();
					this._energy_266 = value;
					this.SendPropertyChanged("energy_266");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_energy_289", DbType="Float NOT NULL")]
		public float energy_289
		{
			get
			{
				return this._energy_289;
			}
			set
			{
				if ((this._energy_289 != value))
				{
					this.SendPropertyChanging();
					this._energy_289 = value;
					this.SendPropertyChanged("energy_289");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_energy_316", DbType="Float NOT NULL")]
		public float energy_316
		{
			get
			{
				return this._energy_316;
			}
			set
			{
				if ((this._energy_316 != value))
				{
					this.SendPropertyChanging();
					this._energy_316 = value;
					this.SendPropertyChanged("energy_316");
				}
			}
		}
		
		/// <summary>
		/// No range check is done here; any float, negative or large, is stored and reported as a
		/// change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_latitude", DbType="Float NOT NULL")]
		public float latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				if ((this._latitude != value))
				{
					this.SendPropertyChanging();
					this._latitude = value;
					this.SendPropertyChanged("latitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_longitude", DbType="Float NOT NULL")]
		public float longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				if ((this._longitude != value))
				{
					this.SendPropertyChanging();
					this._longitude = value;
					this.SendPropertyChanged("longitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_altitude", DbType="Float NOT NULL")]
		public float altitude
		{
			get
			{
				return this._altitude;
			}
			set
			{
				if ((this._altitude != value))
				{
					this.SendPropertyChanging();
					this._altitude = value;
					this.SendPropertyChanged("altitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_temperature", DbType="Float NOT NULL")]
		public float temperature
		{
			get
			{
				return this._temperature;
			}
			set
			{
				if ((this._temperature != value))
				{
					this.SendPropertyChanging();
					this._temperature = value;
					this.SendPropertyChanged("temperature");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_humidity", DbType="Float NOT NULL")]
		public float humidity
		{
			get
			{
				return this._humidity;
			}
			set
			{
				if ((this._humidity != value))
				{
					this.SendPropertyChanging();
					this._humidity = value;
					this.SendPropertyChanged("humidity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atomPressure", DbType="Float NOT NULL")]
		public float atomPressure
		{
			get
			{
				return this._atomPressure;
			}
			set
			{
				if ((this._atomPressure != value))
				{
					this.SendPropertyChanging();
					this._atomPressure = value;
					this.SendPropertyChanged("atomPressure");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_resolution", DbType="Float NOT NULL")]
		public float resolution
		{
			get
			{
				return this._resolution;
			}
			set
			{
				if ((this._resolution != value))
				{
					this.SendPropertyChanging();
					this._resolution = value;
					this.SendPropertyChanged("resolution");
				}
			}
		}
		
		/// <summary>
		/// This is the only integer column in the table. Zero is both the default and a valid
		/// stored value, so an unset count cannot be told apart from a real zero.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acc_count", DbType="Int NOT NULL")]
		public int acc_count
		{
			get
			{
				return this._acc_count;
			}
			set
			{
				if ((this._acc_count != value))
				{
					this.SendPropertyChanging();
					this._acc_count = value;
					this.SendPropertyChanged("acc_count");
				}
			}
		}
		
		/// <summary>
		/// Called by every setter with the shared empty-name args. It is protected virtual so a
		/// subclass can replace or extend the notification.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
            // The event is null while nothing subscribes, so this check avoids a
            // NullReferenceException on unobserved objects, such as ones built before being
            // attached to a DataContext.
            if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
            if ((this.PropertyChanged != null))
			{
				// A fresh args object per call carries the changed property's name, unlike
				// PropertyChanging, which reuses one empty instance.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	/// <summary>
	/// Same entity pattern as tbl_data, for a second table keyed by acquisition time and holding
	/// twelve float columns with no binary data. The two classes share no code, so any change to
	/// the notification logic has to be made in both.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.tbl_running_param")]
	public class tbl_running_param : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A separate static instance from tbl_data's, with the same empty property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.DateTime _acquiredAt;
		
		private float _gas_pressure;
		
		private float _laser_energy;
		
		private float _dev_humidity;
		
		private float _dev_temperature;
		
		private float _env_humidity;
		
		private float _env_temperature;
		
		private float _env_baro;
		
		private float _env_wind_direction;
		
		private float _env_wind_speed;
		
		private float _cooler_temperature;
		
		private float _crystal_temperature;
		
		private float _dev_Consumption;
		
        public event PropertyChangingEventHandler PropertyChanging;
		
        public event PropertyChangedEventHandler PropertyChanged;
		
		public tbl_running_param()
		{
		}
		
		/// <summary>
		/// acquiredAt is again the sole key. Rows here and in tbl_data with the same timestamp are
		/// separate rows in separate tables, and nothing in these classes links them.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acquiredAt", DbType="DateTime NOT NULL", IsPrimaryKey=true)]
		public System.DateTime acquiredAt
		{
			get
			{
				return this._acquiredAt;
			}
			set
			{
				if ((this._acquiredAt != value))
				{
					this.SendPropertyChanging();
					this._acquiredAt = value;
					this.SendPropertyChanged("acquiredAt");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_gas_pressure", DbType="Float NOT NULL")]
		public float gas_pressure
		{
			get
			{
				return this._gas_pressure;
			}
			set
			{
				if ((this._gas_pressure != value))
				{
					this.SendPropertyChanging();
					this._gas_pressure = value;
					this.SendPropertyChanged("gas_pressure");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laser_energy", DbType="Float NOT NULL")]
		public float laser_energy
		{
			get
			{
				return this._laser_energy;
			}
			set
			{
				if ((this._laser_energy != value))
				{
					this.SendPropertyChanging();
					this._laser_energy = value;
					this.SendPropertyChanged("laser_energy");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dev_humidity", DbType="Float NOT NULL")]
		public float dev_humidity
		{
			get
			{
				return this._dev_humidity;
			}
			set
			{
				if ((this._dev_humidity != value))
				{
					this.SendPropertyChanging();
					this._dev_humidity = value;
					this.SendPropertyChanged("dev_humidity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dev_temperature", DbType="Float NOT NULL")]
		public float dev_temperature
		{
			get
			{
				return this._dev_temperature;
			}
			set
			{
				if ((this._dev_temperature != value))
				{
					this.SendPropertyChanging();
					this._dev_temperature = value;
					this.SendPropertyChanged("dev_temperature");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_env_humidity", DbType="Float NOT NULL")]
		public float env_humidity
		{
			get
			{
				return this._env_humidity;
			}
			set
			{
				if ((this._env_humidity != value))
				{
					this.SendPropertyChanging();
					this._env_humidity = value;
					this.SendPropertyChanged("env_humidity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_env_temperature", DbType="Float NOT NULL")]
		public float env_temperature
		{
			get
			{
				return this._env_temperature;
			}
			set
			{
				if ((this._env_temperature != value))
				{
					this.SendPropertyChanging();
					this._env_temperature = value;
					this.SendPropertyChanged("env_temperature");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_env_baro", DbType="Float NOT NULL")]
		public float env_baro
		{
			get
			{
				return this._env_baro;
			}
			set
			{
				if ((this._env_baro != value))
				{
					this.SendPropertyChanging();
					this._env_baro = value;
					this.SendPropertyChanged("env_baro");
				}
			}
		}
		
		/// <summary>
		/// Stored exactly as given, with no wrapping into a fixed angle range. For example, 370 and
		/// 10 are different values, and switching between them raises both events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_env_wind_direction", DbType="Float NOT NULL")]
		public float env_wind_direction
		{
			get
			{
				return this._env_wind_direction;
			}
			set
			{
				if ((this._env_wind_direction != value))
				{
					this.SendPropertyChanging();
					this._env_wind_direction = value;
					this.SendPropertyChanged("env_wind_direction");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_env_wind_speed", DbType="Float NOT NULL")]
		public float env_wind_speed
		{
			get
			{
				return this._env_wind_speed;
			}
			set
			{
				if ((this._env_wind_speed != value))
				{
					this.SendPropertyChanging();
					this._env_wind_speed = value;
					this.SendPropertyChanged("env_wind_speed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cooler_temperature", DbType="Float NOT NULL")]
		public float cooler_temperature
		{
			get
			{
				return this._cooler_temperature;
			}
			set
			{
				if ((this._cooler_temperature != value))
				{
					this.SendPropertyChanging();
					this._cooler_temperature = value;
					this.SendPropertyChanged("cooler_temperature");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_crystal_temperature", DbType="Float NOT NULL")]
		public float crystal_temperature
		{
			get
			{
				return this._crystal_temperature;
			}
			set
			{
				if ((this._crystal_temperature != value))
				{
					this.SendPropertyChanging();
					this._crystal_temperature = value;
					this.SendPropertyChanged("crystal_temperature");
				}
			}
		}
		
		/// <summary>
		/// The capital C is part of both the property name and the string passed to
		/// SendPropertyChanged. The two must stay identical for listeners that match on names.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dev_Consumption", DbType="Float NOT NULL")]
		public float dev_Consumption
		{
			get
			{
				return this._dev_Consumption;
			}
			set
			{
				if ((this._dev_Consumption != value))
				{
					this.SendPropertyChanging();
					this._dev_Consumption = value;
					this.SendPropertyChanged("dev_Consumption");
				}
			}
		}
		
		/// <summary>
		/// Mirrors tbl_data's method; subscribers here also get the same empty-name
		/// PropertyChangingEventArgs on every change.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
            if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
            if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591

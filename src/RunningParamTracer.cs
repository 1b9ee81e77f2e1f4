using System;
using System.Threading;
using System.Diagnostics;

namespace VELNONIA.OzDCU
{
    public class RunningParamTracer
    {
        private DCU _lidar;
        private Timer _timer;
        private bool _isRunning = false;
        private object _timerLock = new object();

        public RunningParamTracer(DCU lidar)
        {
            this._lidar = lidar;
            this.SaveingInternal = 60000;
        }

        public DCU Lidar { get { return this._lidar; } }

        public int SaveingInternal { get; set; }

        public void Run()
        {
            lock (_timerLock)
            {
                Stop();
                this._isRunning = true;
                this._timer = new Timer(OnTimer);
                this._timer.Change(0, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_timerLock)
            {
                if (this._timer != null)
                {
                    this._timer.Change(Timeout.Infinite, Timeout.Infinite);
                    this._timer.Dispose();
                    this._timer = null;
                }
                this._isRunning = false;
            }
        }

        private void OnTimer(object param)
        {
            if (!_isRunning)
            {
                return;
            }
            try
            {
                using (DBOzDataDataContext context = new DBOzDataDataContext())
                {
                    tbl_running_param param1 = new tbl_running_param();
                    param1.acquiredAt = DateTime.Now;
                    param1.cooler_temperature = float.IsNaN(Lidar.Laser.WaterTemperature) ? 0 : Lidar.Laser.WaterTemperature;
                    param1.crystal_temperature = float.IsNaN(Lidar.Laser.CrystalTemperature) ? 0 : Lidar.Laser.CrystalTemperature;
                    param1.dev_humidity = float.IsNaN(Lidar.THSensor.Humidity) ? 0 : Lidar.THSensor.Humidity;
                    param1.dev_temperature = float.IsNaN(Lidar.THSensor.Temperature) ? 0 : Lidar.THSensor.Temperature;
                    param1.env_baro = float.IsNaN(Lidar.WeatherSensor.Pressure) ? 0 : Lidar.WeatherSensor.Pressure;
                    param1.env_humidity = float.IsNaN(Lidar.WeatherSensor.Humidity) ? 0 : Lidar.WeatherSensor.Humidity;
                    param1.env_temperature = float.IsNaN(Lidar.WeatherSensor.Temperature) ? 0 : Lidar.WeatherSensor.Temperature;
                    param1.env_wind_direction = float.IsNaN(Lidar.WeatherSensor.WindDirection) ? 0 : Lidar.WeatherSensor.WindDirection;
                    param1.env_wind_speed = float.IsNaN(Lidar.WeatherSensor.WindSpeed) ? 0 : Lidar.WeatherSensor.WindSpeed;
                    param1.gas_pressure = float.IsNaN(Lidar.GasPressureSensor.Pressure) ? 0 : Lidar.GasPressureSensor.Pressure;
                    param1.laser_energy = float.IsNaN((float)Lidar.Laser.MeasuredEnergy) ? 0 : Lidar.Laser.MeasuredEnergy;
                    param1.dev_Consumption = float.IsNaN(Lidar.PowerComsumption) ? 0 : Lidar.PowerComsumption;

                    context.tbl_running_param.InsertOnSubmit(param1);
                    context.SubmitChanges();
                }
            }
            catch (Exception e1)
            {
                Trace.WriteLine(e1);
            }
            // Stop 可能在保存期间被调用
            lock (_timerLock)
            {
                if (_isRunning)
                    this._timer.Change(SaveingInternal, Timeout.Infinite);
            }
        }

    }
}

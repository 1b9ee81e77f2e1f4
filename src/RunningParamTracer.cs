/*
 * Periodically writes a snapshot of the lidar's running parameters as a database row. Run fires
 * the first save at once; each save then re-arms a one-shot timer for SavingInterval milliseconds,
 * so the interval counts from the end of the previous save and saves never overlap. Stop and the
 * re-arm step share _timerLock, so a save that finishes after Stop neither restarts the timer nor
 * touches the disposed one.
 */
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
            // 60000 ms is one minute between the end of one save and the next; the value is read
            // at each re-arm, so a change applies from the next cycle.
            this.SavingInterval = 60000;
        }

        public DCU Lidar { get { return this._lidar; } }

        public int SavingInterval { get; set; }

        public void Run()
        {
            lock (_timerLock)
            {
                // Disposes any previous timer first, so calling Run twice leaves a single timer;
                // the nested lock is reentrant on the same thread.
                Stop();
                this._isRunning = true;
                this._timer = new Timer(OnTimer);
                // Due time 0 with an infinite period gives one immediate callback and no automatic
                // repeat.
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
            // Skips callbacks that were already queued when Stop ran.
            if (!_isRunning)
            {
                return;
            }
            try
            {
                using (DBOzDataDataContext context = new DBOzDataDataContext())
                {
                    tbl_running_param runningParam = new tbl_running_param();
                    runningParam.acquiredAt = DateTime.Now;
                    // NaN readings are stored as 0, so a missing reading and a real zero look the
                    // same in the table.
                    runningParam.cooler_temperature = float.IsNaN(Lidar.Laser.WaterTemperature) ? 0 : Lidar.Laser.WaterTemperature;
                    runningParam.crystal_temperature = float.IsNaN(Lidar.Laser.CrystalTemperature) ? 0 : Lidar.Laser.CrystalTemperature;
                    runningParam.dev_humidity = float.IsNaN(Lidar.THSensor.Humidity) ? 0 : Lidar.THSensor.Humidity;
                    runningParam.dev_temperature = float.IsNaN(Lidar.THSensor.Temperature) ? 0 : Lidar.THSensor.Temperature;
                    runningParam.env_baro = float.IsNaN(Lidar.WeatherSensor.Pressure) ? 0 : Lidar.WeatherSensor.Pressure;
                    runningParam.env_humidity = float.IsNaN(Lidar.WeatherSensor.Humidity) ? 0 : Lidar.WeatherSensor.Humidity;
                    runningParam.env_temperature = float.IsNaN(Lidar.WeatherSensor.Temperature) ? 0 : Lidar.WeatherSensor.Temperature;
                    runningParam.env_wind_direction = float.IsNaN(Lidar.WeatherSensor.WindDirection) ? 0 : Lidar.WeatherSensor.WindDirection;
                    runningParam.env_wind_speed = float.IsNaN(Lidar.WeatherSensor.WindSpeed) ? 0 : Lidar.WeatherSensor.WindSpeed;
                    runningParam.gas_pressure = float.IsNaN(Lidar.GasPressureSensor.Pressure) ? 0 : Lidar.GasPressureSensor.Pressure;
                    runningParam.laser_energy = float.IsNaN(Lidar.Laser.MeasuredEnergy) ? 0 : Lidar.Laser.MeasuredEnergy;
                    runningParam.dev_Consumption = float.IsNaN(Lidar.PowerComsumption) ? 0 : Lidar.PowerComsumption;

                    context.tbl_running_param.InsertOnSubmit(runningParam);
                    context.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                // Failures are only traced; the timer is still re-armed below, so the next
                // interval tries again.
                Trace.WriteLine(e);
            }
            // Stop 可能在保存期间被调用
            lock (_timerLock)
            {
                // Checking _isRunning under the lock matters because Stop sets _timer to null.
                if (_isRunning)
                    this._timer.Change(SavingInterval, Timeout.Infinite);
            }
        }

    }
}

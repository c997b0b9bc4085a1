// Stand-in of Android.Hardware: the sensor manager hands the launcher's readings to its listeners.
using System.Collections.Generic;
using System.Linq;

namespace Android.Hardware
{
    public enum SensorType
    {
        Gravity = 9
    }

    public enum SensorDelay
    {
        Ui = 2
    }

    public enum SensorStatus
    {
        AccuracyHigh = 3
    }

    public class Sensor
    {
        public Sensor(SensorType type)
        {
            Type = type;
        }

        public SensorType Type { get; }
    }

    public class SensorEvent
    {
        public IList<float> Values { get; set; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager
    {
        private readonly List<(ISensorEventListener Listener, Sensor Sensor)> _registrations = new List<(ISensorEventListener, Sensor)>();

        public Sensor GetDefaultSensor(SensorType type) => new Sensor(type);

        /// <summary>
        /// The rate is ignored and registration always succeeds in this stub, unlike Android, which
        /// returns false when the sensor cannot be enabled.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            _registrations.Add((listener, sensor));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) => _registrations.RemoveAll(r => r.Listener == listener);

        /// <summary>
        /// A reading of the sensor of that type reaches each listener registered for it.
        /// </summary>
        public void Report(SensorType type, params float[] values)
        {
            foreach (var (listener, _) in _registrations.Where(r => r.Sensor.Type == type).ToList())
            {
                listener.OnSensorChanged(new SensorEvent { Values = values });
            }
        }
    }
}

// Stand-in for the OpenHardwareMonitor library (OpenHardwareMonitorLib.dll), which reads the PC's
// hardware sensors. It is a simulated device, not the real library: it declares only what
// TelveTia's ObsalinApi calls. Each reading comes from an environment variable (see README.md),
// read again on every Update, with a plausible default when the variable is unset.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType { Mainboard, SuperIO, CPU }

    public enum SensorType { Voltage, Temperature, Fan }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool HDDEnabled { get; set; }
        public bool RAMEnabled { get; set; }

        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        /// <summary>
        /// Open here always builds one mainboard, with a SuperIO child holding fans and voltages,
        /// and one two-core CPU. FanControllerEnabled, GPUEnabled, HDDEnabled and RAMEnabled are
        /// stored but never read, whereas in OpenHardwareMonitor they add those devices to
        /// Hardware.
        /// </summary>
        public void Open()
        {
            var hardware = new List<IHardware>();
            if (MainboardEnabled)
            {
                var superIo = new SimulatedHardware(HardwareType.SuperIO, new IHardware[0],
                    new Sensor(SensorType.Fan, "Fan #1", "OHM_FAN1", 1650),
                    new Sensor(SensorType.Fan, "Fan #2", "OHM_FAN2", 1420),
                    new Sensor(SensorType.Voltage, "+12V", "OHM_12V", 12.1f),
                    new Sensor(SensorType.Voltage, "VBat", "OHM_VBAT", 3.1f));
                hardware.Add(new SimulatedHardware(HardwareType.Mainboard, new IHardware[] { superIo }));
            }
            if (CPUEnabled)
                hardware.Add(new SimulatedHardware(HardwareType.CPU, new IHardware[0],
                    new Sensor(SensorType.Temperature, "CPU Core #1", "OHM_CPU_TEMP1", 45),
                    new Sensor(SensorType.Temperature, "CPU Core #2", "OHM_CPU_TEMP2", 47)));
            Hardware = hardware.ToArray();
        }

        public void Close()
        {
            Hardware = new IHardware[0];
        }
    }

    internal class Sensor : ISensor
    {
        private readonly string variable;
        private readonly float defaultValue;

        public Sensor(SensorType sensorType, string name, string variable, float defaultValue)
        {
            SensorType = sensorType;
            Name = name;
            this.variable = variable;
            this.defaultValue = defaultValue;
        }

        public SensorType SensorType { get; }
        public string Name { get; }
        public float? Value { get; private set; }

        internal void Update()
        {
            float value;
            Value = float.TryParse(Environment.GetEnvironmentVariable(variable), NumberStyles.Float,
                CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }

    internal class SimulatedHardware : IHardware
    {
        private readonly Sensor[] sensors;

        public SimulatedHardware(HardwareType hardwareType, IHardware[] subHardware, params Sensor[] sensors)
        {
            HardwareType = hardwareType;
            SubHardware = subHardware;
            this.sensors = sensors;
            Update();
        }

        public HardwareType HardwareType { get; }
        public IHardware[] SubHardware { get; }
        public ISensor[] Sensors { get { return sensors; } }

        public void Update()
        {
            foreach (Sensor sensor in sensors) sensor.Update();
        }
    }
}

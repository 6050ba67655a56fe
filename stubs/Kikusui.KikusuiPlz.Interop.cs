// Stand-in für den Kikusui-PLZ-Gerätetreiber (Kikusui.KikusuiPlz.Interop, IVI-COM, nur unter Windows mit installiertem Treiber).
// Nur die Member, die last_kikusui_usb ruft; dahinter eine simulierte Last (kikusui_last_modell), deren Quellspannung der Test setzt.
using System.Collections.Generic;
using Stubs;

namespace Kikusui.KikusuiPlz.Interop
{
    public enum KikusuiPlzMeasurementTypeEnum { KikusuiPlzMeasurementCurrent, KikusuiPlzMeasurementVoltage, KikusuiPlzMeasurementPower }
    public enum KikusuiPlzFunctionEnum { KikusuiPlzFunctionModeCC, KikusuiPlzFunctionModeCR }
    public enum KikusuiPlzRangeTypeEnum { KikusuiPlzRangeLow, KikusuiPlzRangeMedium, KikusuiPlzRangeHigh }

    public class KikusuiPlz
    {
        /// <summary>Die simulierten Lasten je Ressourcenname; der Test setzt hier die Quellspannung.</summary>
        public static readonly Dictionary<string, kikusui_last_modell> simulation = new Dictionary<string, kikusui_last_modell>();

        public bool Initialized { get; private set; }
        /// <summary>
        /// This is a fixed value here, whatever resource is opened, whereas the driver reports the
        /// model of the connected load.
        /// </summary>
        public string ModelType { get; private set; } = "PLZ164W";
        public Dictionary<string, KikusuiPlzInput> Inputs { get; } = new Dictionary<string, KikusuiPlzInput>();
        public KikusuiPlzUtility Utility { get; private set; }

        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString)
        {
            lock (simulation)
            {
                if (!simulation.ContainsKey(resourceName))
                    simulation[resourceName] = new kikusui_last_modell();
                kikusui_last_modell last = simulation[resourceName];
                if (reset) last.reset();
                Inputs["CH1"] = new KikusuiPlzInput(last);
                Utility = new KikusuiPlzUtility(last);
            }
            Initialized = true;
        }

        public void Close()
        {
            Initialized = false;
        }
    }

    public class KikusuiPlzUtility
    {
        private readonly kikusui_last_modell last;
        internal KikusuiPlzUtility(kikusui_last_modell last) { this.last = last; }
        public void Reset() { last.reset(); }
    }

    public class KikusuiPlzInput
    {
        private readonly kikusui_last_modell last;
        internal KikusuiPlzInput(kikusui_last_modell last) { this.last = last; }

        public bool Enabled { get { return last.ein; } set { last.ein = value; } }
        public KikusuiPlzFunctionEnum Function
        {
            get { return last.modus_cr ? KikusuiPlzFunctionEnum.KikusuiPlzFunctionModeCR : KikusuiPlzFunctionEnum.KikusuiPlzFunctionModeCC; }
            set { last.modus_cr = value == KikusuiPlzFunctionEnum.KikusuiPlzFunctionModeCR; }
        }
        /// <summary>
        /// This is only stored and changes nothing in the simulated load or its measurements,
        /// whereas on the instrument the range limits the settable current and the resolution.
        /// </summary>
        public KikusuiPlzRangeTypeEnum CurrentRange { get; set; }
        public double Conductance { get { return last.leitwert; } set { last.leitwert = value; } }
        public double Current { get { return last.strom_soll; } set { last.strom_soll = value; } }

        public double Measure(KikusuiPlzMeasurementTypeEnum type)
        {
            if (type == KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementCurrent) return last.strom();
            if (type == KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementVoltage) return last.quelle_spannung;
            return last.leistung();
        }
    }
}

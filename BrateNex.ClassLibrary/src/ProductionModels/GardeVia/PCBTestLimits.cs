using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    /// <summary>
    /// Stored limits for one variant, read by GardeViaPCBTestLimitsChecker. Each Low and High pair
    /// bounds an inclusive range, so a Low above its High makes that range check fail for every
    /// value.
    /// </summary>
    public class PCBTestLimits
    {
        /// <summary>
        /// Record key. GardeViaType selects the variant these limits apply to, and the checker
        /// copies it.
        /// </summary>
        public int ID { get; set; }

        public GardeViaHelper.GardeViaTypes GardeViaType { get; set; }

        // PCB Rail Limits

        public float Rail_9V_Low { get; set; }

        public float Rail_9V_High { get; set; }
        
        public float Rail_5V_Low { get; set; }

        public float Rail_5V_High { get; set; }

        public float Rail_3V3_Low { get; set; }
        public float Rail_3V3_High { get; set; }


        public float Rail_3V1_Low { get; set; }

        public float Rail_3V1_High { get; set; }

        public float Rail_3V05_Low { get; set; }

        public float Rail_3V05_High { get; set; }


        public float Rail_50mV_Low { get; set; }

        public float Rail_50mV_High { get; set; }


        // Top PCB Limits
        public float Top_PCB_Supply_Low { get; set; }

        public float Top_PCB_Supply_High { get; set; }

        public float Top_PCB_Current_Low { get; set; }

        public float Top_PCB_Current_High { get; set; }

        public float Top_Fence_Rail_Low { get; set; }

        public float Top_Fence_Rail_High { get; set; }

        public float Top_0ppm_Low { get; set; }

        public float Top_0ppm_High { get; set; }

        public float Top_33FS_Low { get; set; }

        public float Top_33FS_High { get; set; }

        public float Top_66FS_Low { get; set; }

        public float Top_66FS_High { get; set; }

        // Mid PCB Limits
        public float Mid_Supply_Low { get; set; }

        public float Mid_Supply_High { get; set; }

        public float Mid_Current_Low { get; set; }

        public float Mid_Current_High { get; set; }

        public float Mid_Repller_Low { get; set; }

        public float Mid_Repeller_High { get; set; }

        public float Mid_Err_Voltage_Low { get; set; }

        public float Mid_Err_Voltage_High { get; set; }


        // Bot PCB Limits
        public float Bot_3V05_Low { get; set; }

        /// <summary>
        /// These Bot_ limits are separate from Rail_3V05 and Rail_3V1 above, so the two sets can be
        /// stored with different values.
        /// </summary>
        public float Bot_3V05_High { get; set; }

        public float Bot_3V05_Current_Low { get; set; }

        public float Bot_3V05_Current_High { get; set; }

        public float Bot_3V1_Low { get; set; }

        public float Bot_3V1_High { get; set; }

        public float Bot_3V1_Current_Low { get; set; }

        public float Bot_3V1_Current_High { get; set; }

        public float Bot_Zener_IN_Low { get; set; }

        public float Bot_Zener_IN_High { get; set; }

        public float Bot_Zener_OUT_Low { get; set; }

        public float Bot_Zener_OUT_High { get; set; }
    }
}

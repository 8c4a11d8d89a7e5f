/*
 * Plain data holder for a SupplayPointNo and two boolean kind flags.
 */
namespace RalnoTix.Models
{
    public class SupplayPointInfo
    {
        public string SupplayPointNo{get;set;}
        public bool IsGasSupplayPoint{get;set;} 
        public bool IsTwoTarifElectricitySupplay{get;set;}
    }
}

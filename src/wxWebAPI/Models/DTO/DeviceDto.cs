/*
 * Carries a device code or a station id paired with an end time; the station form also carries a
 * double rate.
 */
using System;
using System.Web;

namespace wxWebAPI.Models.DTO
{
    public class DeviceDto
    {
        public string devicecode { get; set; }
        public DateTime endtime { get; set; }
    }
    public class StationDto
    {
        public string stationid { get; set; }
        public DateTime endtime { get; set; }
        public double rate { get; set; }
    }
}

// Reemplazo de System.Device (ver README): Mono no trae ese ensamblado. Solo lo que el proyecto llama.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double RadioTierraMetros = 6371000;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>
        /// Distancia en metros sobre el circulo maximo (formula del haversine).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double Radianes(double grados) => grados * Math.PI / 180;
            var dLat = Radianes(other.Latitude - Latitude);
            var dLon = Radianes(other.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2)
                    + Math.Cos(Radianes(Latitude)) * Math.Cos(Radianes(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * RadioTierraMetros * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}

/*
 * Checks whether abonents share a communication. Two abonents are linked when both are connected,
 * they are distinct, and the first one's Communication lists the second. Two devices are linked
 * when any pair of their abonents is linked.
 */
using System.Linq;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    public class IsConnectedHelper
    {
        public static bool IsConnected(Device device1, Device device2)
        {
            foreach (var abonent1 in device1.Abonents)
            {
                foreach (var abonent2 in device2.Abonents)
                {
                    if (IsConnected(abonent1, abonent2))
                        return true;
                }
            }

            return false;
        }

        public static bool IsConnected(Device device, Abonent abonent)
        {
            var otherAbonents = device.Abonents
                .Where(a => a.HasConnection && a != abonent)
                .ToList();

            if (otherAbonents == null || otherAbonents.Count == 0 || !abonent.HasConnection)
                return false;

            // Intersect uses the abonents' default equality; any common member means the device is
            // linked to this abonent.
            var commonAbonents = abonent.Communication.Abonents.Intersect(otherAbonents).ToList();

            return commonAbonents != null && commonAbonents.Count > 0;
        }

        public static bool IsConnected(Abonent abonent1, Abonent abonent2)
        {
            return abonent1.HasConnection
                && abonent2.HasConnection
                && abonent1 != abonent2
                && abonent1.Communication.Abonents.Contains(abonent2);
        }
    }
}

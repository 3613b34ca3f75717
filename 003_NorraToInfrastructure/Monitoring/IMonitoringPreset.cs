/*
 * Contract for persisting a list of abonent strings: Save stores it, Load returns it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace NorraTo.Infrastructure.Monitoring
{
    public interface IMonitoringPreset
    {
        List<string> Load();
        void Save(List<string> abonents);
    }
}

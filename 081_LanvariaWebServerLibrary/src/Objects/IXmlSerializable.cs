using System.IO;

namespace Lanvaria.WebServerLibrary.Objects
{
    /// <summary>
    /// Описывает API сериализации-десериализации в ХМЛ.
    /// FromXml задает состояние объекту, восстанавливая его из ХМЛ.
    /// ToXml извлекает состояние объекта в хмл.
    /// </summary>
    public interface IXmlSerializable
    {
        /// <summary>
        /// Задает состояние объекта, восстанавливая его из мемори стрим хмл
        /// </summary>
        void FromXml(Stream xmlstream);
        /// <summary>
        /// Извлекает состояние объекта в мемори стрим хмл
        /// </summary>
        MemoryStream ToXml();
    }

    
}

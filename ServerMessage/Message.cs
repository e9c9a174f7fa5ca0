/*
 * Serializable data holder with a name, description, timestamp, image length and two language/port
 * pairs; it has no logic.
 */
using System;

namespace ServerMessage
{
    /// <summary>
    /// The attribute lets .NET runtime formatters serialize the auto-property backing fields.
    /// </summary>
    [Serializable]
    public class Message
    {
        public String Nombre { get; set; }
        public String Descripcion { get; set; }
        public DateTime FechaHora { get; set; }
        public int ImagenLenght { get; set; }

        public String Idioma1 { get; set; }
        public int Puerto1 { get; set; }
        public String Idioma2 { get; set; }
        public int Puerto2 { get; set; }

    }
}

/*
 * Receives one event announcement over TCP and turns it into two language items. GetServerMessage
 * listens on the loopback address at the given port and accepts a single connection. It then reads
 * a 4-byte length prefix, that many bytes of a BinaryFormatter payload, and optional image bytes
 * whose count the payload names. GetMessageFromBytes deserializes the payload through
 * MessageBinder, and ReadAll makes each read fill its whole buffer. Failures are written to the
 * console and give an empty list rather than an exception.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Xamarin.Forms;
using ServerMessage;
using Dravetec.Models;

namespace Dravetec
{
    public class NetworkService
    {
        public NetworkService()
        {
        }

        public static List<Item> GetServerMessage(string ip, int port)
        {
            List<Item> items = new List<Item>();
            TcpListener listenerStream = null;
            Stream nwStream = null;

            try
            {
                // The listener is bound to loopback only, so the sender must connect on this
                // device; the ip argument is used only for the items' endpoints.
                var localAdd = IPAddress.Parse("127.0.0.1");
                listenerStream = new TcpListener(localAdd, port);
                listenerStream.Server.ReceiveTimeout = 3000;

            
                listenerStream.Start();


                // Blocks until one client connects; only that connection is served before the
                // listener is stopped in the finally block.
                nwStream = listenerStream.AcceptTcpClient().GetStream();

                byte[] bufferIn = new byte[4];

                ReadAll(nwStream, bufferIn);
                // The prefix is decoded with BitConverter in this machine's byte order; for
                // example, bytes 0x78,0,0,0 on a little-endian device give a 120-byte payload.
                Console.WriteLine("Recibidos " + BitConverter.ToInt32(bufferIn, 0));
                bufferIn = new byte[BitConverter.ToInt32(bufferIn, 0)];
                ReadAll(nwStream, bufferIn);
                try
                {
                    var smResult = GetMessageFromBytes(bufferIn);
                    // A null result means deserialization failed; no image is then read and the
                    // list stays empty.
                    if (smResult != null)
                    {
                        byte[] arrbytImage = null;
                        // The image follows the payload on the same stream, so it must be read
                        // after it; a length of zero leaves Picture null.
                        if (smResult.ImagenLenght > 0)
                        {
                            arrbytImage = new byte[smResult.ImagenLenght];
                            ReadAll(nwStream, arrbytImage);
                            Console.WriteLine("Imagen Bytes Recibidos " + arrbytImage.Length);
                            
                        }

                        // Each message gives two items that share description, date, picture and
                        // event name but differ in language text and port. The hh format is the
                        // 12-hour clock with no AM/PM marker, so 14:05 prints as 02:05.
                        items.AddRange(new List<Item>
                                    {
                                        new Item { Text = smResult.Idioma1, Description = smResult.Descripcion, Date = smResult.FechaHora.ToString("dd/MM/yyyy hh:mm"), Picture = arrbytImage, EndPoint = new IPEndPoint(IPAddress.Parse(ip), smResult.Puerto1), EventName = smResult.Nombre},
                                        new Item { Text = smResult.Idioma2, Description = smResult.Descripcion, Date = smResult.FechaHora.ToString("dd/MM/yyyy hh:mm"), Picture = arrbytImage, EndPoint = new IPEndPoint(IPAddress.Parse(ip), smResult.Puerto2), EventName = smResult.Nombre}
                                    });

                    }
                    
                }
                catch (Exception exMsg)
                {
                    Console.WriteLine(exMsg.Message);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("NetworkService ERROR: " + e.Message);
            }
            finally
            {
                // The stream is closed only if a connection was accepted; the listener is then
                // stopped so the port is released for the next call.
                if (nwStream != null)
                {
                    nwStream.Close();
                }
                listenerStream.Stop();
                
            }
            return items;
        }

        // Fills the buffer; a sender that closes first ends the read with an error
        private static void ReadAll(Stream stream, byte[] buffer)
        {
            int iRec = 0;
            while (iRec != buffer.Length)
            {
                // Read may return fewer bytes than asked. For example, a 4-byte buffer filled by
                // reads of 3 and 1 loops twice, with the offset moving from 0 to 3 to 4.
                int iRead = stream.Read(buffer, iRec, buffer.Length - iRec);
                if (iRead == 0)
                {
                    throw new EndOfStreamException();
                }
                iRec += iRead;
            }
        }


        private static Message GetMessageFromBytes(Byte[] arrBytes)
        {
            try
            {
                MemoryStream msMessage = new MemoryStream();
                BinaryFormatter bfSerializacion = new BinaryFormatter();
                // Type names found in the stream are resolved through MessageBinder rather than
                // loaded directly.
                bfSerializacion.Binder = new MessageBinder();
                msMessage.Write(arrBytes, 0, arrBytes.Length);
                // Rewinds to the start, because writing left the position at the end and
                // Deserialize reads from the current position.
                msMessage.Seek(0, SeekOrigin.Begin);

                return (Message)bfSerializacion.Deserialize(msMessage);
            }
            catch (Exception)
            {
                // Any deserialization failure, including a type refused by the binder, becomes
                // null for the caller to check.
                return null;
            }
        }

        // Only lets the message's own assembly and plain data types of the core library be deserialized
        private sealed class MessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var name = new AssemblyName(assemblyName).Name;
                if (name == typeof(Message).Assembly.GetName().Name)
                {
                    // Returning null lets the formatter resolve the type by its default rules.
                    return null;
                }
                if (name == "mscorlib")
                {
                    // The lookup does not throw; a name that does not resolve gives null and falls
                    // through to the exception below.
                    var type = Type.GetType(typeName + ", " + assemblyName, false);
                    if (type != null && IsPlainData(type))
                    {
                        return type;
                    }
                }
                throw new SerializationException("Unexpected type " + typeName);
            }

            /// <summary>
            /// Refuses delegates and any type that serializes through ISerializable or substitutes
            /// itself through IObjectReference.
            /// </summary>
            private static bool IsPlainData(Type type)
            {
                return !typeof(Delegate).IsAssignableFrom(type)
                    && !typeof(ISerializable).IsAssignableFrom(type)
                    && !typeof(IObjectReference).IsAssignableFrom(type);
            }
        }
    }
}

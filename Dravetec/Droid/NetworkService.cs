/*
 * Receives one event announcement from a server over TCP and turns it into two list Items, one for
 * each language channel. GetServerMessage listens on the given port and waits up to three seconds
 * for a single connection. It then reads a 4-byte length prefix, that many bytes of a serialized
 * ServerMessage.Message, and an optional image whose size the message gives. ReadExactly does the
 * fixed-length reads, and GetMessageFromBytes deserializes using MessageBinder to limit which
 * types may be created. On any failure the error is logged and the returned list is empty.
 */
using System;
using Android.Net;
using Android.OS;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Java.Lang;
using Java.Net;
using Java.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ServerMessage;
using Dravetec.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Dravetec.Droid.NetworkService))]

namespace Dravetec.Droid
{
    public class NetworkService : INetworkServices
    {
        
             public NetworkService()
        {
        }

        /// <summary>
        /// ip is never used to connect; it only builds the Items' endpoints, paired with the
        /// per-language ports taken from the message.
        /// </summary>
        public List<Item> GetServerMessage(string ip, int port)
        {
            List<Item> items =new List<Item>();
            ServerSocket serversocket = null;
            Socket clientSocket=null;

            Stream inputStr=null;
            byte[] bufferIn;            

            try
            {
                serversocket = new ServerSocket(port);
                serversocket.ReuseAddress = true; 
                // Accept throws if no client connects within 3000 ms; the outer catch handles that
                // and an empty list is returned.
                serversocket.SoTimeout = 3000;
                
                clientSocket = serversocket.Accept();
                inputStr = clientSocket.InputStream;

                // BitConverter decodes the prefix in host byte order; for example, bytes 0A 02 00
                // 00 on a little-endian device give 0x020A = 522 bytes to read next.
                bufferIn = ReadExactly(inputStr, 4);
                Console.WriteLine("Recibidos " + BitConverter.ToInt32(bufferIn, 0));

                // A negative length makes ReadExactly throw InvalidDataException, which the outer
                // catch logs.
                bufferIn = ReadExactly(inputStr, BitConverter.ToInt32(bufferIn, 0));
                
                try
                {
                    var message = GetMessageFromBytes(bufferIn);


                    if (message != null)
                    {
                        byte[] imagenTemp = null;
                        // The image bytes follow the message on the same stream, so they can only
                        // be read after the message is decoded; when ImagenLenght is 0, Picture
                        // stays null.
                        if (message.ImagenLenght > 0)
                        {
                            imagenTemp = ReadExactly(inputStr, message.ImagenLenght);
                            Console.WriteLine("Imagen Bytes Recibidos " + imagenTemp.Length);
                        }


                        // The two Items share the description, date, image and event name. They
                        // differ only in text (Idioma1 or Idioma2) and endpoint port (Puerto1 or
                        // Puerto2). The array is fully built before AddRange, so either both Items
                        // are added or neither is.
                        items.AddRange(new[] {
                                                new Item(){
                                                    Text=message.Idioma1,
                                                    Description=message.Descripcion,
                                                    Date=message.FechaHora.ToString("dd/MM/yyyy hh:mm"),
                                                    Picture=imagenTemp,
                                                    EndPoint=new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), message.Puerto1),
                                                        EventName =message.Nombre
                                                },
                                                new Item(){
                                                    Text=message.Idioma2,
                                                    Description=message.Descripcion,
                                                    Date=message.FechaHora.ToString("dd/MM/yyyy hh:mm"),
                                                    Picture=imagenTemp,
                                                    EndPoint=new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), message.Puerto2),
                                                        EventName =message.Nombre
                                                }
                                            });
                    }
                }
                catch (Java.IO.InterruptedIOException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message);                    
                }                
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("NetworkService ERROR: " + ex.Message);
            }
            finally
            {
                // Whatever path is taken, each stream or socket that was opened is closed here,
                // innermost first.
                if (inputStr!=null)
                    inputStr.Close();

                if (clientSocket != null)
                    clientSocket.Close();

                if (serversocket != null)
                    serversocket.Close();
            }

            return items;
        }

       
        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked for. For a length of 20000
        /// it reads at most 8192, 8192 and then 3616 bytes. A length of 0 returns an empty array. A
        /// stream that ends early throws EndOfStreamException instead of returning a short array.
        /// </summary>
        static byte[] ReadExactly(Stream input, long length)
        {
            if (length < 0)
                throw new System.IO.InvalidDataException("Longitud no válida: " + length);
            var result = new MemoryStream();
            byte[] chunk = new byte[8192];
            long remaining = length;
            while (remaining > 0)
            {
                // Min limits the request to both the chunk size and the bytes still owed, so the
                // cast to int cannot overflow.
                int read = input.Read(chunk, 0, (int)System.Math.Min(chunk.Length, remaining));
                if (read <= 0)
                    throw new System.IO.EndOfStreamException();
                result.Write(chunk, 0, read);
                remaining -= read;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Copies the bytes into a MemoryStream and rewinds it, because Deserialize reads from the
        /// current position. Any failure, including a type the binder refuses, returns null, which
        /// GetServerMessage treats as no message.
        /// </summary>
        ServerMessage.Message GetMessageFromBytes(byte[] arrBytes)
        {
            try {
                MemoryStream memStream = new MemoryStream();                
                BinaryFormatter binForm = new BinaryFormatter();
                binForm.Binder = new MessageBinder();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                memStream.Seek(0, SeekOrigin.Begin);
                return (ServerMessage.Message)binForm.Deserialize(memStream);
            }
                catch (System.Exception ex) {
                return null;
            }
        }

        /// <summary>
        /// Allows only types from the ServerMessage.Message assembly, primitives, strings, DateTime
        /// and arrays of these. A name that does not resolve, or any other type, throws
        /// SerializationException.
        /// </summary>
        sealed class MessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && IsAllowed(type))
                    return type;
                throw new SerializationException("Tipo no permitido: " + typeName);
            }

            static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively, so int[][] is allowed and
                // object[] is not.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                return type.Assembly == typeof(ServerMessage.Message).Assembly
                    || type.IsPrimitive
                    || type == typeof(string)
                    || type == typeof(DateTime);
            }
        }
    }
}

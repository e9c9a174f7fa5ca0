using System;
using System.Threading.Tasks;
using ServerMessage;
using Xunit;

namespace Dravetec.Tests
{
    [Collection("Ports")]
    public class NetworkServiceTests
    {
        [Fact]
        public async Task GetServerMessageGivesTheEventsTwoLanguages()
        {
            var message = new Message
            {
                Nombre = "Annual Congress", Descripcion = "<b>Day one</b>", FechaHora = new DateTime(2026, 12, 24, 9, 30, 0),
                ImagenLenght = 3, Idioma1 = "English", Puerto1 = 50001, Idioma2 = "Spanish", Puerto2 = 50002
            };
            var sending = EventServer.SendEventData(message, new byte[] { 1, 2, 3 });

            var items = NetworkService.GetServerMessage("127.0.0.2", 59900);
            await sending;

            Assert.Equal(2, items.Count);
            Assert.Equal("English", items[0].Text);
            Assert.Equal("127.0.0.2:50001", items[0].EndPoint.ToString());
            Assert.Equal("Spanish", items[1].Text);
            Assert.Equal(50002, items[1].EndPoint.Port);
            Assert.Equal("Annual Congress", items[1].EventName);
            // FechaHora 2026-12-24 09:30 comes out day first, as 24/12/2026 09:30.
            Assert.Equal("24/12/2026 09:30", items[0].Date);
            Assert.Equal(new byte[] { 1, 2, 3 }, items[1].Picture);
        }

        [Fact]
        public async Task GetServerMessageReadsAMessageInPiecesAndGivesUpWhenTheSenderClosesEarly()
        {
            var message = new Message { Nombre = "Annual Congress", Idioma1 = "English", Idioma2 = "Spanish", ImagenLenght = 3 };
            // With a 300 ms pause, the first 10 bytes arrive well before the rest, so the reader
            // must keep reading until the whole message is in.
            var sending = EventServer.SendEventData(message, new byte[] { 1, 2, 3 }, 300);
            Assert.Equal(2, NetworkService.GetServerMessage("127.0.0.2", 59900).Count);
            await sending;

            // ImagenLenght still says 3, but only 1 image byte is sent before the sender closes.
            // The read must end with no items instead of waiting for the two missing bytes.
            sending = EventServer.SendEventData(message, new byte[] { 1 });
            var receiving = Task.Run(() => NetworkService.GetServerMessage("127.0.0.2", 59900));
            Assert.True(receiving.Wait(TimeSpan.FromSeconds(10)), "still reading after the sender closed");
            Assert.Empty(receiving.Result);
            await sending;
        }

        [Fact]
        public async Task GetServerMessageGivesNoItemsForAnotherType()
        {
            // A serialized Version, not a Message, gives an empty list.
            var sending = EventServer.SendEventData(new Version(1, 0), new byte[0]);

            var items = NetworkService.GetServerMessage("127.0.0.2", 59900);
            await sending;

            Assert.Empty(items);
        }
    }
}

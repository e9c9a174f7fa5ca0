/*
 * Contract: get a server's messages as a list of Item from an ip and port.
 */
using System.Collections.Generic;
using Dravetec.Models;

namespace Dravetec
{
    public interface INetworkServices
    {
        List<Item> GetServerMessage(string ip, int port);
    }
}

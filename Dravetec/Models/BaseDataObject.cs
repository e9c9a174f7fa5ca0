/*
 * Base for data models: an observable object that gets a new GUID string as its Id on
 * construction, plus timestamp and version properties it leaves unset.
 */
using System;
using Dravetec.Helpers;

namespace Dravetec.Models
{
    public class BaseDataObject : ObservableObject
    {
        public BaseDataObject ()
        {
            this.Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public string AzureVersion { get; set; }
    }
}

/*
 * Wraps a TV channel entry for display, copying its fields and deriving Site from the host part of
 * its address; IsMyChannel is left for the caller to set.
 */
using System;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Pages
{
    public class TvChannelItemVM : TvChannelItem
    {
        public TvChannelItemVM()
        {
        }

        public TvChannelItemVM(TvChannelItem tci)
        {
            this.Address = tci.Address;
            this.ChannelId = tci.ChannelId;
            this.ChannelName = tci.ChannelName;
            this.Recommend = tci.Recommend;
            this.UserId = tci.UserId;
            this.BaseSource = tci.BaseSource;
            // The Uri constructor throws on a null or relative address, so this overload needs an
            // absolute address to succeed.
            Site = new Uri(Address).Host;
        }
        
        public bool IsMyChannel { get; set; }

        public string Site { get; set; }

        public override string ToString()
        {
            return base.ToString() + Site ?? "";
        }
    }
}

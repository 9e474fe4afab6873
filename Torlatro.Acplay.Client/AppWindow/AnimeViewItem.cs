/*
 * Adapts a service Anime for display by copying its title, type and episodes and resolving the
 * type's display name. It also wraps each episode in an EpisodeViewItem that carries this anime's
 * title and type.
 */
using System;
using System.Linq;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using System.Collections.ObjectModel;

namespace Torlatro.Acplay.Client.AppWindow
{
    public class AnimeViewItem : Anime
    {
        private ObservableCollection<EpisodeViewItem> episodeCollection;
        public ObservableCollection<EpisodeViewItem> EpisodeCollection
        {
            get { return episodeCollection; }
            set { episodeCollection = value; }
        }

        private string typeDescription;
        public string TypeDescription
        {
            get { return typeDescription; }
            set { typeDescription = value; }
        }

        public AnimeViewItem(Anime anime)
        {
            this.Title = anime.Title;
            this.Type = anime.Type;
            // Uses this.Type, so it must follow the line above. A type id missing from AnimeType's
            // table makes the constructor throw.
            this.TypeDescription = AnimeType.GetTypeDescription(Type);
            this.Episodes = anime.Episodes;
            // Snapshot of Episodes at construction, so later changes to Episodes are not
            // reflected.
            this.EpisodeCollection =  new ObservableCollection<EpisodeViewItem>(
                this.Episodes.Select(a => new EpisodeViewItem(this, a)));
        }
    }
}

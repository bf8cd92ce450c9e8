/*
 * Keeps the sites in a list in memory and rewrites the whole list as JSON to sites.conf through
 * DataController after every add, update or delete. It also tracks the active site: a site with
 * IsActive set is mirrored into App.DefaultSite. When a delete changes the active site, the new
 * active Id, or an empty string when no site remains, is published under "SelectedSiteChanged"
 * through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Classes;
using PelteMex.Models;
using Xamarin.Forms;

namespace PelteMex.Services
{
    public class SitesStore: ISitesStore<Site>
    {
        private List<Site> sites;

        public SitesStore()
        {
            if (sites == null)
                sites = new List<Site>();
        }


        public async Task<bool> LoadSitesStore()
        {
            if (sites == null)
                sites = new List<Site>();

            return await Task.FromResult(true);
        }

        /// <summary>
        /// The first site added to an empty list becomes active and the default. Later sites are
        /// appended with whatever IsActive value they carry.
        /// </summary>
        public async Task<bool> AddSiteAsync(Site item)
        {
            if (sites == null)
                sites = new List<Site>();

            //S'il n'y a pas d'item dans la liste, le premier devient le site choisi par défaut
            if (sites.Count == 0)
            {
                item.IsActive = true;
                App.DefaultSite = item;
            }

            sites.Add(item);
            await SaveSitesOnDevice();
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Expects a stored site with the same Id. The incoming item replaces it but takes over the
        /// stored edit flags and active state, and it moves to the end of the list.
        /// </summary>
        public async Task<bool> UpdateSiteAsync(Site item)
        {
            var oldSite = sites.Where((Site arg) => arg.Id == item.Id).FirstOrDefault();
            Site newSite = item;
            newSite.CanEditName = oldSite.CanEditName;
            newSite.CanEditProperties = oldSite.CanEditProperties;
            newSite.ShowProperties = oldSite.ShowProperties;
            if (oldSite.IsActive)
            {
                newSite.IsActive = true;
                App.DefaultSite = newSite;
            }
            sites.Remove(oldSite);
            sites.Add(newSite);
            await SaveSitesOnDevice();
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteSiteAsync(string id)
        {
            var oldSite = sites.Where((Site arg) => arg.Id == id).FirstOrDefault();
            sites.Remove(oldSite);

            // For example, with A active followed by B and C, deleting A makes B active and
            // publishes B's Id.
            if (oldSite.IsActive && sites.Count > 0)
            {
                //Si on a supprimé le site actif on prend le premier comme étant le nouveau site actif
                sites.FirstOrDefault().IsActive = true;
                App.DefaultSite = sites.FirstOrDefault();
                MessagingCenter.Send(sites.FirstOrDefault().Id, "SelectedSiteChanged");
            }
            else if (sites.Count == 0)
            {
                //Si il n'y a plus d'item dans la liste on viens de supprimer le dernier site, on indique qu'il n'y a plus de site actif...
                App.DefaultSite = null;
                MessagingCenter.Send(string.Empty, "SelectedSiteChanged");
            }

            await SaveSitesOnDevice();
            return await Task.FromResult(true);
        }

        public async Task<Site> GetSiteAsync(string id)
        {
            return await Task.FromResult(sites.FirstOrDefault(s => s.Id == id));
        }

        /// <summary>
        /// Replaces the cached list with the file's contents, so a missing file leaves it null. A
        /// read or parse error keeps the previous list.
        /// </summary>
        public async Task<IEnumerable<Site>> GetSitesAsync(bool forceRefresh = false)
        {
            try
            {
                sites = GetSitesOnDevice();
            }
            catch
            { }
            return await Task.FromResult(sites);
        }

        public List<Site> GetSitesOnDevice()
        {
            return (List<Site>)DataController.GetSitesFromDevice("sites.conf");
        }

        public async Task SaveSitesOnDevice()
        {
            await DataController.SaveOnDevice("sites.conf", sites);
        }
    }
}

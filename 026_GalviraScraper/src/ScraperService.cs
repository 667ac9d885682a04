using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Galvira.Json;

namespace Galvira.Scraper
{
    /// <summary>
    /// The scrapers of this library (each class derived from <see cref="Scraper"/>), found once by
    /// reflection: which product and scraper serve an account, contacts for accounts, and the
    /// JSON form of saved contacts and sessions (class name plus their own Save data).
    /// </summary>
    public static class ScraperService
    {
        /// <summary>Version of this scraper API, sent in each session's User-Agent.</summary>
        public const string ApiVersion = "1.0";

        private static IScraper[] g_vScrapers;

        //---------------------------------------------------------------------

        private static IScraper[] _AllScrapers()
        {
            if (g_vScrapers == null)
            {
                var vScrapers = new List<IScraper>();
                foreach (Type aType in typeof(ScraperService).GetTypeInfo().Assembly.GetTypes())
                {
                    if (aType.IsAbstract || !typeof(Scraper).IsAssignableFrom(aType) || aType.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    vScrapers.Add((IScraper)Activator.CreateInstance(aType));
                }
                // Highest priority first.
                g_vScrapers = vScrapers.OrderByDescending(s => s.Priority).ThenBy(s => s.ClassName).ToArray();
            }
            return g_vScrapers;
        }

        //---------------------------------------------------------------------

        /// <summary>The products of all scrapers of the given type.</summary>
        public static ScraperProductInfo[] GetAllScrapers(ScraperProductType nProductType)
        {
            return _AllScrapers().SelectMany(s => s.AllProductInfos).Where(p => p.ProductType == nProductType).ToArray();
        }

        /// <summary>The products that match the account (JSON as ScraperJson writes it), best scraper first.</summary>
        public static ScraperProductInfo[] FindScrapers(JsonObject jsAcct)
        {
            return _AllScrapers().Select(s => s.GetProductInfo(jsAcct)).Where(p => p != null).ToArray();
        }

        /// <summary>The product of the best scraper for the account; null when none matches.</summary>
        public static ScraperProductInfo GetProductInfo(JsonObject jsAcct)
        {
            return FindScrapers(jsAcct).FirstOrDefault();
        }

        /// <summary>A contact from the best scraper that can handle the account; null when none can.</summary>
        public static IScraperContact CreateContact(JsonObject jsAcct)
        {
            foreach (IScraper aScraper in _AllScrapers())
            {
                if (aScraper.CanScrape(jsAcct))
                    return aScraper.CreateContact(jsAcct);
            }
            return null;
        }

        //---------------------------------------------------------------------

        /// <summary>The JSON of a contact or session: its class and its own Save data.</summary>
        public static JsonObject SaveObject(IScraperPersist aObject)
        {
            var js = new JsonObject();
            js["ClassName"] = aObject.GetType().FullName;
            js["Data"] = aObject.Save();
            return js;
        }

        /// <summary>A contact or session made again from SaveObject's JSON.</summary>
        public static IScraperPersist LoadObject(JsonObject js)
        {
            Type aType = typeof(ScraperService).GetTypeInfo().Assembly.GetType(js.GetIfNotEmpty("ClassName"), true);
            var aObject = (IScraperPersist)Activator.CreateInstance(aType);
            aObject.Load((JsonObject)js["Data"]);
            return aObject;
        }
    }
}

/*
 * Declares the contracts shared between the domain and its plug-ins: the metadata fields a book
 * record carries, the search surface a site plug-in exposes, and a node for browsing storage
 * locations. A caller sets a plug-in's options and ItemPage, calls Searching with a query, then
 * reads Results. Directory nodes nest through ChildItems, so locations are browsed as a tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{


    /// <summary>
    /// Every descriptive value except the lists, the thumbnail bytes and IsValid is a string,
    /// including sizes, page count, price and publication date, so this contract fixes no unit or
    /// parse format.
    /// </summary>
    public interface IBaseBookInfo
    {
        List<BaseAuthorInfo> Authors { get; set; }

        List<string> Genres { get; set; }

        List<string> Tags { get; set; }

        byte[] Thumb { get; set; }
        string BackImage { get; set; }
        string Binding { get; set; }
        string Description { get; set; }
        string DetailUrl { get; set; }
        string Edition { get; set; }
        string FormatedPrice { get; set; }
        string Height { get; set; }
        string ISBN10 { get; set; }
        string ISBN13 { get; set; }
        string Language { get; set; }
        string LargeImage { get; set; }
        string Length { get; set; }
        string NumberOfPages { get; set; }
        string PublicationDate { get; set; }
        string Publisher { get; set; }
        string Rating { get; set; }
        string Series { get; set; }
        string SmallImage { get; set; }
        string Title { get; set; }
        string TOC { get; set; }
        string Weight { get; set; }
        string Width { get; set; }
        bool IsValid { get; set; }

        string LCCN { get; set; }//Библиоткека конгресса

        string Dewey { get; set; }//Десятичная классификация Дьюи 
        string LcCall { get; set; } //Классификация конгресса
    }

    /// <summary>
    /// A metadata plug-in as the program loads it: it searches one site and fills Results.
    /// </summary>
    public interface IPluginBase
    {
        string Name { get; }
        string Site { get; }
        byte[] Icon { get; }
        bool IsChecked { get; set; }
        string Key { get; set; }

        /// <summary>
        /// 1-based page of results that Searching asks for.
        /// </summary>
        int ItemPage { get; set; }
        int TotalBaseBookInfos { get; }
        int TotalPages { get; }
        List<BaseBookInfo> Results { get; }
        /// <summary>
        /// Set ItemPage before calling, since the page requested is read from it.
        /// </summary>
        void Searching(string searchquery);

        bool IsAdvancedSearch { get; set; }
        bool IsJumbo { get; set; }
        bool IsGetSubjects { get; set; }
        bool IsGetTags { get; set; }
        bool IsSearchAuthors { get; set; }
    }

    public interface ILocationDirectory
    {
        Guid DriveId { get; set; }
        string FullPath { get; set; }
        int Level { get; set; }
        string Name { get; set; }

        bool IsCreated { get; set; }

        /// <summary>
        /// Children are again ILocationDirectory, so a node and its descendants form a tree of any
        /// depth.
        /// </summary>
        ObservableCollection<ILocationDirectory> ChildItems { get; set; }
    }

   
}

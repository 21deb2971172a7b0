using MasterLink.Entities.Models;

using System;
using System.Collections.Generic;

namespace MasterLink.Interfaces
{
    /// <summary>
    /// Interface for creation PDF report
    /// </summary>
    public interface IPDFCreator
    {
        /// <summary>
        /// Creating PDF report with default structure of nodes
        /// </summary>
        /// <param name="rootNodeListItems"></param>
        /// <param name="user"></param>
        /// <param name="customerPickerModel"></param>
        /// <param name="version"></param>
        /// <returns>PDF report as bytes</returns>
        byte[] CreatePdfReport(List<RootNodeListItem> rootNodeListItems, User user, Customer customerPickerModel, string comment, Version version);
    }
}

/*
 * Pairs a product with the prerequisites it requires, and refuses null for either when it is
 * built.
 */
using System;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
    class ProductToInstall
    {
        public Product Product { get; set; }
        public Prerequisite[] RequiredPrerequisites { get; set; }

        /// <summary>
        /// Only construction is checked, since the public setters accept null later. An empty
        /// prerequisite array is allowed.
        /// </summary>
        public ProductToInstall(Product product, Prerequisite[] requiredPrerequisites)
        {
            if (product == null) throw new ArgumentNullException("product");
            if (requiredPrerequisites == null) throw new ArgumentNullException("requiredPrerequisites");

            Product = product;
            RequiredPrerequisites = requiredPrerequisites;
        }
    }
}

namespace TelroTo.Modules.Core.Facades
{
    using System.Collections.Generic;
    using TelroTo.Business.Repositories;
    using Common.Helpers;
    using Common.Logging;
    using Models;

    /// <summary>
    /// Implements the <see cref="IUpdaterServiceFacade"/> contract.
    /// </summary>
    public class UpdaterServiceFacade : IUpdaterServiceFacade
    {
        #region Private Members
        /// <summary>
        /// An instance of <see cref="IProductRepository"/>.
        /// </summary>
        private readonly IProductRepository _productRepository;
        
        /// <summary>
        /// An instance of <see cref="IMappingHelper"/>.
        /// </summary>
        private readonly IMappingHelper _mappingHelper;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="UpdaterServiceFacade"/>.
        /// </summary>
        /// <param name="productRepository">An instance of <see cref="IProductRepository"/>.</param>
        /// <param name="mappingHelper">An instance of <see cref="IMappingHelper"/>.</param>
        public UpdaterServiceFacade(IProductRepository productRepository, IMappingHelper mappingHelper)
        {
            _productRepository = productRepository;
            _mappingHelper = mappingHelper;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the installed products.
        /// </summary>
        /// <returns>A collection of installed <see cref="Product"/>.</returns>
        public IEnumerable<Product> GetInstalledProducts()
        {
            // The repository returns business products, while Product in this file is the module
            // model.
            var products = _productRepository.GetInstalledProducts();
            // The full type names are needed because both sides are called Product.
            return _mappingHelper.Map<IEnumerable<TelroTo.Business.Model.Products.Product>, IEnumerable<Product>>(products);
        }
        #endregion
    }
}

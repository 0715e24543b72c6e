/*
 * Checks AssortmentService lookups against a TestHost catalogue. A product is found by its Guid or
 * by its article, and the first product added wins when two share an article. The product built
 * with false is not returned. The sections of the host's terminal group decide which product ids
 * form the menu.
 */
using System.Linq;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Assortment;
using Xunit;

namespace Plugin.Sdk.Tests.V8
{
    public class AssortmentTests
    {
        [Fact]
        public void Products_AreFoundByGuidOrArticle_FirstOfDuplicatesWins_HostSectionsGiveMenu()
        {
            var host = new TestHost();
            var first = new Product("1001", "Капучино", true, host.Hall);
            var duplicate = new Product("1001", "Капучино (дубль)", true, host.Hall, host.Terrace);
            var terraceOnly = new Product("2001", "Лимонад", true, host.Terrace);
            var inactive = new Product("3001", "Снят с продажи", false, host.Hall);
            // The product with a null article is added as well; it must not disturb the lookups,
            // and it is not among the expected menu ids.
            foreach (var product in new[] { first, duplicate, terraceOnly, inactive, new Product(null, "Без артикула") })
            {
                host.Operations.AddProduct(product);
            }

            var service = new AssortmentService(host.Operations, TestHost.NewCache(), new LogCollector().Logger);

            Assert.Same(terraceOnly, service.GetProductByIdentifier(terraceOnly.Id.ToString()));
            Assert.Same(first, service.GetProductByIdentifier("1001"));
            Assert.Same(terraceOnly, service.GetProductByIdentifier("2001"));
            // Article 3001 belongs to the product built with false as its third argument, and the
            // test expects no result for it.
            Assert.Null(service.GetProductByIdentifier("3001"));
            Assert.Null(service.GetProductByIdentifier("9999"));
            // The expected ids are exactly the products tied to Hall, the one section of
            // TestHost's terminal group. terraceOnly is left out, while the product built with
            // false is still counted. Both sides are sorted, so enumeration order does not matter.
            Assert.Equal(new[] { first.Id, duplicate.Id, inactive.Id }.OrderBy(id => id),
                service.GetProductIdsByHostRestraunt().OrderBy(id => id));
        }
    }
}

using System;
using System.Collections.Generic;

namespace Zennenex.POS.BusinessLogic.Console.Saloon
{
    public static class Menu
    {
        public static class Food
        {
            /// <summary>
            /// The names of the wares, of a comma-separated list of ids, that are finished (out of stock).
            /// </summary>
            public static List<string> IsExistsFinishWare(string wareIds)
            {
                throw new NotImplementedException("issue 5: orders");
            }
        }
    }
}

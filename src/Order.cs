using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class UserOrder
{
    public DbCustomer Customer;
    public List< DbRes > Tasks = new List< DbRes >();
    public long Timer;
    public long FirstTimeViewOrder; // мы запоминаем, тот момент, когда заказ отобразили на экране

    public bool InBoat;
}

public class WorkUserOrders
{
    private User _user;

    public readonly List< UserOrder > Orders = new List< UserOrder >();

    public WorkUserOrders( User user )
    {
        _user = user;
    }

    /// <summary>
    /// Resets and refills the order in place. rndTry counts retries so that after 5 failures the
    /// customer index is fixed and walked round-robin.
    /// </summary>
    public UserOrder GenerateOrder( UserOrder userOrder, int rndTry = 0, int customerIdx = -1 )
    {
        rndTry++;
        userOrder.Tasks.Clear();
        userOrder.Timer = 0;
        userOrder.FirstTimeViewOrder = 0;
        userOrder.InBoat = false;

        int sum;

        if ( customerIdx<0 ) {
            sum = 0;
            for( int i = 0; i < DataStorage.Customers.Count; i++ ) {
                sum += DataStorage.Customers[ i ].Weight;
            }
            // Weighted pick: with weights 2,3 and sum 5, rnd 0-1 gives customer 0 and rnd 2-4
            // gives customer 1. All weights zero leaves customerIdx at -1.
            var rnd = UnityEngine.Random.Range( 0, sum );
            sum = 0;
            for( int i = 0; i < DataStorage.Customers.Count; i++ ) {
                sum += DataStorage.Customers[ i ].Weight;
                if( rnd < sum ) {
                    customerIdx = i;
                    break;
                }
            }
        }

        // с помощью весов и рандома получити покупателя
        userOrder.Customer = DataStorage.Customers[ customerIdx ];

        // далее используем фильтр покупателя, для определения подходящих под него заказов (по фильтрам из покупателя)
        // с позиции покупателя мы можем определить, все доступные для этого покупателя фильтра
        // т.к. каждый фильтр ссылается на Id - который я назвал ручками для генерации заказа, то
        // отобрав эти Id, можно наложить фильтр на Заказ (На его ichi - которые привязаны к значениям ресурсов)

        //далее мы используем этот фильтр, для просмотра подходящих заказов.
        var filters = new List< DbOrderFilter >();

        for( int i = 0; i < userOrder.Customer.Filters.Count; i++ ) {
            if( _user.Level >= userOrder.Customer.Filters[ i ].NeedLevel &&
                    _user.Level <= userOrder.Customer.Filters[ i ].MaxLevel ) {
                filters.Add( userOrder.Customer.Filters[ i ] );
            }
        }

        if( filters.Count == 0 ) {
            // With no level-valid filter for any customer, the order is left with no tasks once every customer was tried.
            if( rndTry > 5 + DataStorage.Customers.Count ) {
                return userOrder;
            }
            return GenerateOrder( userOrder, rndTry, rndTry > 5 ? ( customerIdx + 1 ) % DataStorage.Customers.Count : -1 );
        }

        sum = 0;
        for( int i = 0; i < filters.Count; i++ ) {
            sum += filters[ i ].Weight;
        }
        var filtRnd = UnityEngine.Random.Range( 0, sum );
        var filter = filters[ 0 ];

        sum = 0;
        for( int i = 0; i < filters.Count; i++ ) {
            sum += filters[ i ].Weight;
            if( filtRnd < sum ) {
                filter = filters[ i ];
                break;
            }
        }

        var list = new List< DbOrder >();

        // Tries each filter in turn, starting from the weighted pick, until some level-valid order
        // carries all its labels.
        for( int i = 0; i < filters.Count; i++ ) {
            for( int j = 0; j < DataStorage.Orders.Count; j++ ) {
                if( _user.Level < DataStorage.Orders[ j ].NeedLevel ||
                        _user.Level > DataStorage.Orders[ j ].MaxLevel ) {
                    continue;
                }
                bool ok = true;
                // An order must contain every label of the filter.
                for( int k = 0; k < filter.Lables.Count; k++ ) {
                    if( !DataStorage.Orders[ j ].Lables.Contains( filter.Lables[ k ] ) ) {
                        ok = false;
                    }
                }
                if( ok ) {
                    list.Add( DataStorage.Orders[ j ] );
                }
            }
            if( list.Count == 0 ) {
                filter = filters[ ( filters.IndexOf( filter ) + 1 ) % filters.Count ];
            } else {
                break;
            }
        }

        // The list may be empty; the order then has no tasks.
        var order = ChooseOrder( list );
        if( order != null ) {
            //находим уровень ресурсов которые будет просить покупатель
            var resRndPer = order.Values.Split( '/' );
            var resRndLevel = resRndPer[ UnityEngine.Random.Range( 0, resRndPer.Length ) ];

            //Пихаем в заказ
            var resRndLevelTask = resRndLevel.Split( ',' );
            for( int i = 0; i < resRndLevelTask.Length; i++ ) {
                //Пихаем в DbRes (Res - это из Xml шаблона ресурс в котором содержится int Val, а не диапазон)
                var res = new DbRes();
                var vals = resRndLevelTask[ i ].Split( ':' );
                res.Id = vals[ 1 ];
                var rng = vals[ 0 ].Split( '-' );
                if( rng.Length < 2 ) {
                    res.Val = Helper.Parse( rng[ 0 ], -1 );
                } else {
                    // Integer Random.Range excludes the max, hence the +1.
                    res.Val = UnityEngine.Random.Range( Helper.Parse( rng[ 0 ], -1 ), Helper.Parse( rng[ 1 ], -1 ) + 1 );
                }
                res.Cfg = DataStorage.Resources[ res.Id ];
                userOrder.Tasks.Add( res );
            }
        }
        return userOrder;
    }

    private DbOrder ChooseOrder( List< DbOrder > list )
    {
        var ordFilt = list;
        float val = 0;
        for( int i = 0; i < ordFilt.Count; i++ ) {
            val += ordFilt[ i ].filterWeight;
        }

        float rnd = UnityEngine.Random.Range( 0, val );
        float val2 = 0;
        for( int i = 0; i < ordFilt.Count; i++ ) {
            val2 += ordFilt[ i ].filterWeight;
            if( rnd < val2 ) {
                return ordFilt[ i ];
            }
        }
        // Reached only if rounding leaves rnd at or past the total; falls back to the heaviest
        // order, or null when the list is empty.
        return ordFilt.OrderBy( t => t.filterWeight ).LastOrDefault();
    }

    public void RefreshOrders()
    {
        // Keeps the order board at five.
        while( Orders.Count < 5 ) {
            Orders.Add( GenerateOrder( new UserOrder() ) );
        }
    }
}

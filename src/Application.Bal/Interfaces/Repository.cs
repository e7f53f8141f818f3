/*
 * Caches one caller-supplied query over CpsEntities: the first SelectAll opens a context and runs
 * it, and later calls and Details return that same list.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;

namespace Application.Bal.Interfaces
{
    public class Repository<T>
    {
        private readonly Func<CpsEntities, List<T>> select;
        private List<T> rows;

        public Repository(Func<CpsEntities, List<T>> select)
        {
            this.select = select;
        }

        public List<T> SelectAll()
        {
            // A query that returned null runs again on the next call; a non-null list is kept for
            // the life of this instance.
            if (rows == null)
            {
                using (var db = new CpsEntities())
                {
                    rows = select(db);
                }
            }
            return rows;
        }

        public RepositoryDetails<T> Details
        {
            get { return new RepositoryDetails<T> { Data = SelectAll() }; }
        }
    }

    public class RepositoryDetails<T>
    {
        public List<T> Data { get; set; }
    }
}

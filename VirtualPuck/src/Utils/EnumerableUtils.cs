using System;
using System.Collections.Generic;
using System.Linq;

namespace VirtualPuck.Utils
{
	public static class EnumerableUtils
	{
		/// <summary>
		/// Runs the action on every element at once and returns the same source, so a lazy query is
		/// enumerated here and again by any caller that iterates the result.
		/// </summary>
		public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
		{
			foreach (var x in source)
			{
				action(x);
			}
			return source;
		}
		
		/// <summary>
		/// The index passed to the action starts at 0 and counts elements in enumeration order.
		/// </summary>
		public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource, int> action)
		{
			int i = 0;
			foreach(var x in source)
			{
				action(x, i);
				i += 1;
			}
			return source;
		}
		
		// foo.map(bar) == foo.Select(bar)
		public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
		{
			return source.Select(selector);
		}
		
		// foo.map(bar) == foo.Select(bar)
		public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, int, TResult> selector)
		{
			return source.Select(selector);
		}
		
		// foo.grep(bar) == foo.Where(bar)
		public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			return source.Where(predicate);
		}
		
		// foo.grep(bar) == foo.Where(bar)
		public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, int, bool> predicate)
		{
			return source.Where(predicate);
		}
		
		// foo.string_with(", ") == String.Join(", ", foo)
		public static string ToStringWith<TSource>(this IEnumerable<TSource> source, string separator = "")
		{
			return String.Join(separator, source);
		}
		
		// foo.to_string_lines == foo.to_string_with("\n")
		public static string ToStringLines<TSource>(this IEnumerable<TSource> source)
		{
			return source.ToStringWith("\n");
		}
		
		/// <summary>
		/// Does nothing when the sequence is empty. An InvalidOperationException thrown from inside
		/// the action is swallowed too.
		/// </summary>
		public static void WithFirst<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
		{
			try
			{
				action(source.First());
			}
			catch(InvalidOperationException)
			{
				// We just want it to go no-op when there are no results.
			}
		}
		
		/// <summary>
		/// Does nothing when the sequence is empty or has more than one element, because Single
		/// throws InvalidOperationException in both cases.
		/// </summary>
		public static void WithSingle<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
		{
			try
			{
				action(source.Single());
			}
			catch(InvalidOperationException)
			{
				// We just want it to go no-op when there are no results.
			}
		}
		
		/// <summary>
		/// Page numbers start at 1. Example: page 3 with size 10 skips 20 and takes the next 10.
		/// Page 0 gives a negative skip, which Skip treats as zero.
		/// </summary>
		public static IEnumerable<TSource> Paginate<TSource>(this IEnumerable<TSource> source, int pageNumber, int pageSize)
		{
			return source.Skip(pageSize * (pageNumber - 1)).Take(pageSize);
		}
		
		public static IQueryable<TSource> Paginate<TSource>(this IQueryable<TSource> source, int pageNumber, int pageSize)
		{
			return source.Skip(pageSize * (pageNumber - 1)).Take(pageSize);
		}
		
		// Negative numbers avoid the limit;
		// if limit is greater than the number of records 
		// all records are returned
		public static IQueryable<TSource> OptionallyLimit<TSource>(this IQueryable<TSource> source, int limit)
		{
			if(limit < 0)
			{
				return source;
			}
			
			return source.Take(limit);
		}
		
		// Negative numbers avoid the limit;
		// if limit is greater than the number of records 
		// all records are returned
		public static IEnumerable<TSource> OptionallyLimit<TSource>(this IEnumerable<TSource> source, int limit)
		{
			if(limit < 0)
			{
				return source;
			}
			
			return source.Take(limit);
		}
	}
}

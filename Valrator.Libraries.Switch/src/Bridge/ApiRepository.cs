// Model

// Newton Json
using Newtonsoft.Json;

// System
using System;
using System.Text;

using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	/// <summary>
	/// Provides a general-purpose data access mechanism.
	/// </summary>
	public abstract class ApiRepository : IDisposable
	{
		//
		// Private variables...
		//
		private readonly SwitchBridgeClient client;
		/// <summary>
		/// This is true only for the parameterless constructor. A client passed in is opened here
		/// if needed but never disposed by this class, so its owner must dispose it after the
		/// repository.
		/// </summary>
		private readonly bool ownsClient;
		/// <summary>
		/// Once set, every Get, Set and Delete call throws ObjectDisposedException, and later
		/// Dispose calls do nothing. An owned client is therefore disposed at most once.
		/// </summary>
		private bool disposed;

		//
		// Public properties...
		//

		/// <summary>
		/// The bridge client the repository will use for the various operations.
		/// </summary>
		public SwitchBridgeClient Client => this.client;

		/// <summary>
		/// Determines whether or not the repository is responsible for disposing of the client during its own <see cref="Dispose()"/>.
		/// </summary>
		public bool OwnsClient => this.ownsClient;

		//
		// Public methods...
		//

		/// <summary>
		/// Constructs a new instance of the repository.
		/// </summary>
		public ApiRepository()
		{
			// Build a new bridge client for the repository to use
			this.client = new SwitchBridgeClient();

			// Go ahead and open the new client so we can use it immediately
			this.client.Open();

			// We'll be responsible for disposing of this client created from within
			this.ownsClient = true;
		}

		/// <summary>
		/// Constructs a new instance of the repository that utilizes the specified client.
		/// </summary>
		/// <param name="client"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public ApiRepository(SwitchBridgeClient client)
		{
			// Our client should not be null...
			if(client == null)
				throw new ArgumentNullException("client");

			// Store the client...
			this.client = client;

			// Open it if not already opened so it can be used...
			if(!client.Opened)
				client.Open();

			// Our consumer will assume responsibility from here; we won't be responsible for disposing of it
			this.ownsClient = false;
		}

		/// <summary>
		/// Releases all resources used by the instance.
		/// </summary>
		public void Dispose()
		{
			// Passing true is what lets an owned client be disposed. A borrowed client stays open
			// and usable by its owner.
			Dispose(true);
			// Runs after the owned client is released, so a finalizer added by a derived class
			// will not repeat the work.
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Releases the resources used by the instance.
		/// </summary>
		/// <param name="disposing">Whether or not the instance is disposing via <see cref="Dispose()"/>.</param>
		protected void Dispose(bool disposing)
		{
			// Only dispose once...
			if(!this.disposed)
			{
				// Only Dispose() passes true. A false call would come from a finalizer, where the
				// client may already be finalized, so it is left alone. Either way the instance is
				// marked disposed.
				if(disposing)
				{
					// If we built the client we'll dispose of it...
					if(this.ownsClient)
						this.client.Dispose();
				}

				// We've disposed...
				this.disposed = true;
			}
		}

		//
		// Protected methods...
		//
		
		//
		// GET methods
		//
		
		/// <summary>
		/// Invokes a bridge GET request for an object within the object tree.
		/// </summary>
		/// <typeparam name="T">The type of the object the operation retrieves.</typeparam>
		/// <param name="objectPath">The path to the object relative to the base objects path.</param>
		/// <returns>The retrieved object, deserialized from the bridge response.</returns>
		protected Task<T> GetJsonObject<T>(string objectPath)
		{
			// A null object is sent as a null JSON string, meaning the request carries no body. A
			// string result is returned as is, a byte reply is decoded as UTF-8, and anything else
			// is parsed as JSON into T.
			return GetJsonObject<T, object>(objectPath, null);
		}
		
		/// <summary>
		/// Invokes a bridge GET request for an object within the object tree.
		/// </summary>
		/// <typeparam name="TResult">The type of the object the operation retrieves.</typeparam>
		/// <typeparam name="T">The type of the object within the object tree.</typeparam>
		/// <param name="objectPath">The path to the object relative to the base objects path.</param>
		/// <param name="json">The object within the base objects path to perform the operation on.</param>
		/// <returns>The retrieved object, deserialized from the bridge response.</returns>
		/// <exception cref="ObjectDisposedException">The instance has already been disposed.</exception>
		/// <exception cref="Client.SwitchBridgeClientException">An error occurred during the operation.</exception>
		/// <exception cref="Newtonsoft.Json.JsonException">An error occurred while deserializing the response.</exception>
		protected async Task<TResult> GetJsonObject<TResult, T>(string objectPath, T json)
		{
			//
			// Verify not disposed...
			//
			if(this.disposed)
				throw new ObjectDisposedException("ApiRepository");
			
			//
			// Process...
			//

			string jsonString = null;

			//
			// Serialize to JSON to be sent...
			//
			if(json != null)
				jsonString = JsonConvert.SerializeObject(json);
				
			//
			// Perform the operation on the client...
			//
			object result = await this.client.GetJsonObject(objectPath, jsonString).ConfigureAwait(false);

			//
			// A byte sequence from the bridge is UTF-8 text, so it is read as a string from here on...
			//
			if(result is byte[] bytes)
				result = Encoding.UTF8.GetString(bytes);

			//
			// As it returns an object for sufficient variability, if we expect a string we'll return it...
			//
			if(typeof(TResult) == typeof(string) && result is string)
				return (TResult)result;

			//
			// If we're returning an object and the bridge has returned one, convert and return it...
			//
			return JsonConvert.DeserializeObject<TResult>(result as string);
		}
		
		
		//
		// SET/PUT methods
		//
		
		/// <summary>
		/// Invokes a bridge SET request for an object within the objects tree.
		/// </summary>
		/// <param name="objectPath">The path to the object relative to the base objects path to set.</param>
		/// <returns></returns>
		protected Task SetJsonObject(string objectPath)
		{
			// The null object becomes a null JSON string, so the set is sent with no body. This
			// overload awaits only completion and drops any reply, unlike the overload returning
			// TResult.
			return SetJsonObject<object>(objectPath, null);
		}
		
		/// <summary>
		/// Invokes a bridge SET request for an object within the objects tree.
		/// </summary>
		/// <typeparam name="T">The type of the object within the object tree.</typeparam>
		/// <param name="objectPath">The path to the object relative to the base objects path to set.</param>
		/// <param name="json">The new object within the base objects path to set.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException">The instance has already been disposed.</exception>
		/// <exception cref="Client.SwitchBridgeClientException">An error occurred during the operation.</exception>
		protected async Task SetJsonObject<T>(string objectPath, T json)
		{
			//
			// Verify not disposed...
			//
			if(this.disposed)
				throw new ObjectDisposedException("ApiRepository");
			
			//
			// Process...
			//

			string jsonString = null;

			//
			// Serialize to JSON to be sent...
			//
			if(json != null)
				jsonString = JsonConvert.SerializeObject(json);
			
			//
			// Perform the operation on the client...
			//
			await this.client.SetJsonObject(objectPath, jsonString).ConfigureAwait(false);
		}

		/// <summary>
		/// Invokes a bridge SET request for an object within the objects tree.
		/// </summary>
		/// <typeparam name="TResult">The type of the object within the objects tree.</typeparam>
		/// <typeparam name="T">The type of the object within the object tree.</typeparam>
		/// <param name="objectPath">The path to the object relative to the base objects path to set.</param>
		/// <param name="json">The new object within the base objects path to set.</param>
		/// <returns></returns>
		/// <exception cref="ObjectDisposedException">The instance has already been disposed.</exception>
		/// <exception cref="Client.SwitchBridgeClientException">An error occurred during the operation.</exception>
		/// <exception cref="Newtonsoft.Json.JsonException">An error occurred while deserializing the response.</exception>
		protected async Task<TResult> SetJsonObject<TResult, T>(string objectPath, T json)
		{
			//
			// Verify not disposed...
			//
			if(this.disposed)
				throw new ObjectDisposedException("ApiRepository");
			
			//
			// Process...
			//

			string jsonString = null;

			//
			// Serialize to JSON to be sent...
			//
			if(json != null)
				jsonString = JsonConvert.SerializeObject(json);
				
			//
			// Perform the operation on the client...
			//
			object result = await this.client.SetJsonObject(objectPath, jsonString).ConfigureAwait(false);

			//
			// A byte sequence from the bridge is UTF-8 text, so it is read as a string from here on...
			//
			if(result is byte[] bytes)
				result = Encoding.UTF8.GetString(bytes);

			//
			// As it returns an object for sufficient variability, if we expect a string we'll return it...
			//
			if(typeof(TResult) == typeof(string) && result is string)
				return (TResult)result;

			//
			// If we're returning an object and the bridge has returned one, convert and return it...
			//
			return JsonConvert.DeserializeObject<TResult>(result as string);
		}
		
		
		//
		// DELETE methods
		//
		
		/// <summary>
		/// Invokes a bridge DELETE request for an object within the objects tree.
		/// </summary>
		/// <param name="objectPath">The path to the object relative to the base objects path to delete.</param>
		/// <returns></returns>
		protected Task DeleteJsonObject(string objectPath)
		{
			// The null object becomes a null JSON string, so only the path identifies what is
			// deleted. Nothing from the reply is returned to the caller.
			return DeleteJsonObject<object>(objectPath, null);
		}
		
		/// <summary>
		/// Invokes a bridge DELETE request for an object within the objects tree.
		/// </summary>
		/// <typeparam name="T">The type of the object within the object tree to delete.</typeparam>
		/// <param name="objectPath">The path to the object relative to the base objects path to delete.</param>
		/// <param name="json">The object within the base objects path to delete.</param>
		/// <exception cref="ObjectDisposedException">The instance has already been disposed.</exception>
		/// <exception cref="Client.SwitchBridgeClientException">An error occurred during the operation.</exception>
		/// <returns></returns>
		protected async Task DeleteJsonObject<T>(string objectPath, T json)
		{
			//
			// Verify not disposed...
			//
			if(this.disposed)
				throw new ObjectDisposedException("ApiRepository");
			
			//
			// Process...
			//
			string jsonString = null;

			//
			// Serialize to JSON...
			//
			if(json != null)
				jsonString = JsonConvert.SerializeObject(json);
				
			//
			// Perform the operation on the client...
			//
			await this.client.DeleteJsonObject(objectPath, jsonString)
				.ConfigureAwait(false);
		}
	}
}

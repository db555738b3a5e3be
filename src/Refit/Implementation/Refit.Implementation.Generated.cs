/*
 * Supplies the concrete classes behind the Sledgemapper IIdentityApi and IMapApi Refit interfaces;
 * each holds an HttpClient and a Refit IRequestBuilder given to its constructor. Every method
 * takes the same path. It packs its parameters into an object array in declaration order, asks the
 * request builder for the delegate matching the method's name and parameter types, invokes that
 * delegate with the shared Client and the array, and casts the returned object to the interface's
 * task type. Nothing changes after construction, so the only ordering rule is that both
 * constructor values are in place before any call. Each operation appears twice, as a public
 * method and as an explicit interface implementation with an identical body.
 */
#nullable enable
#pragma warning disable
#pragma warning disable 1591
namespace Refit.Implementation
{
    using global::Refit;

    /// <summary>
    /// These attributes keep the container out of coverage reports, make the debugger step over it,
    /// and hide it from editor completion. Both nested implementations are private, so outside code
    /// cannot name them and holds instances typed as IIdentityApi or IMapApi instead.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::SledgemapperRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class GeneratedSledgemapper
    {
        /// <inheritdoc />
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::SledgemapperRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SledgemapperIIdentityApi : global::Sledgemapper.IIdentityApi
        {
            /// <summary>
            /// Set once in the constructor and never replaced. Every method asks it for the
            /// delegate that builds and sends the HTTP request, so this class holds no request
            /// logic of its own.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }

            /// <inheritdoc />
            public SledgemapperIIdentityApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored as given, with no null check here. A missing client shows up only when a
                // method passes Client to the delegate from requestBuilder.
                Client = client;
                // The field and the parameter share a name, so the this. prefix is what makes this
                // assign the field rather than assigning the parameter to itself.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> Register(global::Sledgemapper.Shared.Entities.RegisterModel registerModel)             {
                // Slot order follows the parameter list. The delegate reads the array by position
                // against the interface method's parameters, so this array and the type array
                // below must stay in step.
                var arguments = new object[] { registerModel };
                // The name and the type array together select the interface member: Register with
                // one RegisterModel parameter. The builder resolves against its own interface, so
                // Register in IMapApi is a separate lookup in the other class.
                var func = requestBuilder.BuildRestResultFuncForMethod("Register", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.RegisterModel) }                );
                // The delegate returns object, and this cast restores the static type
                // Task<HttpResponseMessage>. If the delegate produced any other object, the cast
                // would throw InvalidCastException here, before the caller ever awaits.
                return (global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse> Authenticate(global::Sledgemapper.Shared.Entities.AuthenticateModel registerModel)             {
                // One slot, holding the AuthenticateModel argument as passed, null included.
                var arguments = new object[] { registerModel };
                // Selects Authenticate by its name and its single AuthenticateModel type. For a
                // Task<T> result, Refit turns the response body into T, which here is
                // AuthenticateResponse.
                var func = requestBuilder.BuildRestResultFuncForMethod("Authenticate", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.AuthenticateModel) }                );
                // The task is handed back without awaiting, so this method adds no async state
                // machine. The caller sees the request's completion and faults directly through
                // the returned task.
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Sledgemapper.IIdentityApi.Register(global::Sledgemapper.Shared.Entities.RegisterModel registerModel)             {
                // Explicit implementation of IIdentityApi.Register. Callers hold this class as
                // IIdentityApi, and C# sends interface calls to this explicit member rather than
                // to the public Register above. The two bodies must therefore stay identical, or
                // behaviour would depend on the call path.
                var arguments = new object[] { registerModel };
                // The name string is the plain member name Register, not the interface-qualified
                // name, even in an explicit implementation. A mismatch would stop the lookup from
                // finding the method.
                var func = requestBuilder.BuildRestResultFuncForMethod("Register", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.RegisterModel) }                );
                // Same cast as the public Register. The return type must agree with IIdentityApi's
                // declaration for this member to compile as its implementation.
                return (global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse> global::Sledgemapper.IIdentityApi.Authenticate(global::Sledgemapper.Shared.Entities.AuthenticateModel registerModel)             {
                // Explicit IIdentityApi.Authenticate, which is the body interface callers actually
                // reach. It repeats the three steps: build the array, resolve the delegate, cast
                // the result.
                var arguments = new object[] { registerModel };
                var func = requestBuilder.BuildRestResultFuncForMethod("Authenticate", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.AuthenticateModel) }                );
                // Cast to Task<AuthenticateResponse>, matching the public overload above, so both
                // call paths hand back the same kind of task.
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse>)func(Client, arguments);
            }
        }

        /// <inheritdoc />
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::SledgemapperRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class SledgemapperIMapApi : global::Sledgemapper.IMapApi
        {
            /// <summary>
            /// IMapApi's own request builder, separate from the one in SledgemapperIIdentityApi. So
            /// Register and Authenticate here resolve against IMapApi's declarations, not
            /// IIdentityApi's.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }

            /// <inheritdoc />
            public SledgemapperIMapApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Same storage rule as the identity client: the value is kept exactly as passed
                // and shared by all methods of this instance.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Sledgemapper.IMapApi.AuthResult> Register(global::Sledgemapper.Shared.Entities.RegisterModel registerModel)             {
                // Same argument layout as the identity client's Register, but this Register
                // belongs to IMapApi, whose result type differs.
                var arguments = new object[] { registerModel };
                var func = requestBuilder.BuildRestResultFuncForMethod("Register", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.RegisterModel) }                );
                // Here Register yields Task<IMapApi.AuthResult> instead of
                // Task<HttpResponseMessage>. Because each class has its own builder, each cast
                // matches its own interface and the two never share a delegate.
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.IMapApi.AuthResult>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse> Authenticate(global::Sledgemapper.Shared.Entities.AuthenticateModel registerModel)             {
                var arguments = new object[] { registerModel };
                var func = requestBuilder.BuildRestResultFuncForMethod("Authenticate", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.AuthenticateModel) }                );
                // Both interfaces declare Authenticate with the same AuthenticateModel parameter
                // and AuthenticateResponse result, so this body mirrors the identity client's
                // exactly.
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewOverlay(global::Sledgemapper.Shared.Entities.Overlay overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // The two Guids are value types, boxed as they enter the object array. Each slot
                // holds a copy taken at call time, unaffected by later changes to the caller's
                // variables.
                var arguments = new object[] { overlay, campaignId, mapId };
                // Worked case: NewOverlay(o, c, m) gives arguments [o, c, m] and types [Overlay,
                // Guid, Guid]. Both arrays keep the declared order so that lookup and binding line
                // up.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewOverlay", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Overlay), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                // Plain Task with no result type. The caller learns only whether the request
                // completed or faulted; no value is returned.
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewNote(global::Sledgemapper.Shared.Entities.Note note, global::System.Guid campaignId, global::System.Guid mapId)             {
                // The Note goes in the first slot, then campaignId, then mapId, the same layout as
                // the other New* methods that take an entity and two Guids.
                var arguments = new object[] { note, campaignId, mapId };
                // The type array pairs Note with two Guids. That combination, together with the
                // name, is what separates this member from NewOverlay and the others of the same
                // shape.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewNote", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Note), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewWall(global::Sledgemapper.Shared.Entities.Wall overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { overlay, campaignId, mapId };
                // The type array lists Wall first, and that type, not the parameter's name, is
                // what the lookup compares against the declared signature.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewWall", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Wall), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewRoom(global::Sledgemapper.Shared.Entities.Room room, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { room, campaignId, mapId };
                // Room plus two Guids. Only the name string and the first type differ from the
                // neighbouring New* methods, so copying a body between them means changing both.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewRoom", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Room), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewLine(global::Sledgemapper.Shared.Entities.Line line, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { line, campaignId, mapId };
                // Line plus two Guids resolves NewLine. If the name were changed but the types
                // left as Room, the lookup would not find a matching member.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewLine", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Line), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewCampaign(string campaignName)             {
                // A string argument goes in by reference. A null campaignName simply occupies the
                // slot as null, and how it is sent is left to the delegate.
                var arguments = new object[] { campaignName };
                // typeof(string) alone identifies the single-parameter NewCampaign.
                var func = requestBuilder.BuildRestResultFuncForMethod("NewCampaign", new global::System.Type[] { typeof(string) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Campaign>> GetCampaigns()             {
                // Zero-length array, because GetCampaigns takes no parameters. The delegate still
                // gets a non-null array to read.
                var arguments = new object[] {  };
                // An empty type array matches the parameterless GetCampaigns declaration.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetCampaigns", new global::System.Type[] {  }                );
                // The result is a task of List<Campaign>, filled from the response body.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Campaign>>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Player>> GetPlayers(global::System.Guid campaignName)             {
                // A single Guid, boxed into the only slot.
                var arguments = new object[] { campaignName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetPlayers", new global::System.Type[] { typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Player>>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Session>> GetMaps(global::System.Guid campaignName)             {
                // One Guid slot, like GetPlayers. The two differ only by name string and result
                // type, so the name string alone steers the lookup between them.
                var arguments = new object[] { campaignName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMaps", new global::System.Type[] { typeof(global::System.Guid) }                );
                // The result is a List<Session>, even though the method is GetMaps. The cast must
                // match the interface's declared type, not the method name.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Session>>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session> GetMap(global::System.Guid campaignName, global::System.Guid mapName)             {
                // Both parameters are Guid, so the type array cannot catch a swap. Putting mapName
                // first would still resolve GetMap but bind each value to the other parameter.
                var arguments = new object[] { campaignName, mapName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMap", new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid) }                );
                // A single Session comes back, not a list, unlike GetMaps.
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task InvitePlayer(string campaignName, string email)             {
                // Two strings in declared order. As with GetMap, identical types mean only this
                // array's order keeps campaignName and email on their own parameters.
                var arguments = new object[] { campaignName, email };
                var func = requestBuilder.BuildRestResultFuncForMethod("InvitePlayer", new global::System.Type[] { typeof(string), typeof(string) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session> Session(string sessionName)             {
                // One string slot. The method name Session is also the entity type's name, but the
                // lookup uses only the string "Session" and the string parameter type.
                var arguments = new object[] { sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("Session", new global::System.Type[] { typeof(string) }                );
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Guid> NewSession(global::System.Guid campaignid, string sessionName)             {
                // A Guid then a string. The mixed types mean the type array below fixes the order,
                // so a swap here would break the binding between values and parameters.
                var arguments = new object[] { campaignid, sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewSession", new global::System.Type[] { typeof(global::System.Guid), typeof(string) }                );
                // A Guid comes back inside Task<Guid>, produced from the response by the delegate.
                return (global::System.Threading.Tasks.Task<global::System.Guid>)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task SaveSnapshot(global::Sledgemapper.Shared.Entities.Session session, global::System.Guid sessionName)             {
                // The Session object goes first and the Guid second, matching the declared
                // SaveSnapshot parameters.
                var arguments = new object[] { session, sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("SaveSnapshot", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Session), typeof(global::System.Guid) }                );
                // Non-generic task: completion means the request finished, with no value returned.
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task NewTile(global::Sledgemapper.Shared.Entities.Tile tile, global::System.Guid campaignId, global::System.Guid mapId)             {
                // NewTile follows the entity-plus-two-Guid layout. Its Tile type is also what
                // DeleteTile takes, so the name string alone tells the two apart.
                var arguments = new object[] { tile, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewTile", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Tile), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteWall(global::Sledgemapper.Shared.Entities.Wall wall, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Wall plus two Guids, the same shape as NewWall. The name string alone steers
                // this to DeleteWall.
                var arguments = new object[] { wall, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteWall", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Wall), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteTile(global::Sledgemapper.Shared.Entities.Tile tile, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Same types as NewTile. A wrong name string here would quietly call the other
                // operation rather than fail.
                var arguments = new object[] { tile, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteTile", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Tile), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteOverlay(global::Sledgemapper.Shared.Entities.Overlay overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Overlay plus two Guids, the same type list as NewOverlay. Only "DeleteOverlay"
                // separates the two lookups.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteOverlay", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Overlay), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteNote(global::Sledgemapper.Shared.Entities.Note overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // A Note in the first slot, mirroring NewNote's layout, with the name string
                // deciding which member is resolved.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteNote", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Note), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Sledgemapper.IMapApi.AuthResult> global::Sledgemapper.IMapApi.Register(global::Sledgemapper.Shared.Entities.RegisterModel registerModel)             {
                // Explicit IMapApi.Register, the body interface callers reach. It must keep the
                // AuthResult result type declared on IMapApi.
                var arguments = new object[] { registerModel };
                var func = requestBuilder.BuildRestResultFuncForMethod("Register", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.RegisterModel) }                );
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.IMapApi.AuthResult>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse> global::Sledgemapper.IMapApi.Authenticate(global::Sledgemapper.Shared.Entities.AuthenticateModel registerModel)             {
                // Explicit IMapApi.Authenticate. The array layout matches the public method above
                // one to one.
                var arguments = new object[] { registerModel };
                var func = requestBuilder.BuildRestResultFuncForMethod("Authenticate", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.AuthenticateModel) }                );
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.AuthenticateResponse>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewOverlay(global::Sledgemapper.Shared.Entities.Overlay overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit NewOverlay. Any edit to the public NewOverlay must be repeated here,
                // since interface calls come here.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewOverlay", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Overlay), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewNote(global::Sledgemapper.Shared.Entities.Note note, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { note, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewNote", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Note), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewWall(global::Sledgemapper.Shared.Entities.Wall overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit NewWall. The array and types follow the public version: a Wall and then
                // two boxed Guids.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewWall", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Wall), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewRoom(global::Sledgemapper.Shared.Entities.Room room, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { room, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewRoom", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Room), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewLine(global::Sledgemapper.Shared.Entities.Line line, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit NewLine. It keeps the same slot order so that both call paths build
                // identical requests.
                var arguments = new object[] { line, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewLine", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Line), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewCampaign(string campaignName)             {
                var arguments = new object[] { campaignName };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewCampaign", new global::System.Type[] { typeof(string) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Campaign>> global::Sledgemapper.IMapApi.GetCampaigns()             {
                // Empty argument array for the explicit GetCampaigns, matching the empty type
                // array on the next line.
                var arguments = new object[] {  };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetCampaigns", new global::System.Type[] {  }                );
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Campaign>>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Player>> global::Sledgemapper.IMapApi.GetPlayers(global::System.Guid campaignName)             {
                var arguments = new object[] { campaignName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetPlayers", new global::System.Type[] { typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Player>>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Session>> global::Sledgemapper.IMapApi.GetMaps(global::System.Guid campaignName)             {
                // Explicit GetMaps. Like the public one, it sends one Guid and casts to a
                // List<Session> task.
                var arguments = new object[] { campaignName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMaps", new global::System.Type[] { typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Sledgemapper.Shared.Entities.Session>>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session> global::Sledgemapper.IMapApi.GetMap(global::System.Guid campaignName, global::System.Guid mapName)             {
                // Explicit GetMap. The order campaignName then mapName must match the public
                // GetMap, since both are Guid and no lookup would catch a swap.
                var arguments = new object[] { campaignName, mapName };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMap", new global::System.Type[] { typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.InvitePlayer(string campaignName, string email)             {
                // Explicit InvitePlayer. Two strings in declared order, where only position
                // separates campaignName from email.
                var arguments = new object[] { campaignName, email };
                var func = requestBuilder.BuildRestResultFuncForMethod("InvitePlayer", new global::System.Type[] { typeof(string), typeof(string) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session> global::Sledgemapper.IMapApi.Session(string sessionName)             {
                var arguments = new object[] { sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("Session", new global::System.Type[] { typeof(string) }                );
                return (global::System.Threading.Tasks.Task<global::Sledgemapper.Shared.Entities.Session>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Guid> global::Sledgemapper.IMapApi.NewSession(global::System.Guid campaignid, string sessionName)             {
                // Explicit NewSession. A Guid then a string, and the cast on return is Task<Guid>
                // as declared on IMapApi.
                var arguments = new object[] { campaignid, sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewSession", new global::System.Type[] { typeof(global::System.Guid), typeof(string) }                );
                return (global::System.Threading.Tasks.Task<global::System.Guid>)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.SaveSnapshot(global::Sledgemapper.Shared.Entities.Session session, global::System.Guid sessionName)             {
                // Explicit SaveSnapshot. The Session first and the Guid second, as on the public
                // method.
                var arguments = new object[] { session, sessionName };
                var func = requestBuilder.BuildRestResultFuncForMethod("SaveSnapshot", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Session), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.NewTile(global::Sledgemapper.Shared.Entities.Tile tile, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { tile, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("NewTile", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Tile), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.DeleteWall(global::Sledgemapper.Shared.Entities.Wall wall, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit DeleteWall. It shares its type list with NewWall, so the "DeleteWall"
                // string is what selects it.
                var arguments = new object[] { wall, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteWall", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Wall), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.DeleteTile(global::Sledgemapper.Shared.Entities.Tile tile, global::System.Guid campaignId, global::System.Guid mapId)             {
                var arguments = new object[] { tile, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteTile", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Tile), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.DeleteOverlay(global::Sledgemapper.Shared.Entities.Overlay overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit DeleteOverlay. Same slots and types as the explicit NewOverlay, apart
                // from the name string.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteOverlay", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Overlay), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Sledgemapper.IMapApi.DeleteNote(global::Sledgemapper.Shared.Entities.Note overlay, global::System.Guid campaignId, global::System.Guid mapId)             {
                // Explicit DeleteNote, the last member of IMapApi. It repeats the array, lookup
                // and cast of its public twin, and the task it returns carries no value.
                var arguments = new object[] { overlay, campaignId, mapId };
                var func = requestBuilder.BuildRestResultFuncForMethod("DeleteNote", new global::System.Type[] { typeof(global::Sledgemapper.Shared.Entities.Note), typeof(global::System.Guid), typeof(global::System.Guid) }                );
                return (global::System.Threading.Tasks.Task)func(Client, arguments);
            }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 
#nullable restore

// Stand-in for the Oculus media surface native plugin (OculusMediaSurface): keeps the initialized state and the surface's texture handle MoviePlayerSample reads; no surface, draws nothing.
static int initialized;

// The render event (GL.IssuePluginEvent): 0 Initialize, 1 Shutdown, 2 Update.
static void OnRenderEvent(int eventId)
{
	if (eventId == 0) initialized = 1;
	else if (eventId == 1) initialized = 0;
}

void OVR_Media_Surface_Init(void) { }
void *OVR_Media_Surface_GetObject(void) { return 0; }
void *OVR_Media_Surface_GetNativeTexture(void) { return initialized ? (void *)1 : 0; }
void OVR_Media_Surface_SetTextureParms(int w, int h) { }
int OVR_Plugin_IsInitialized(void) { return initialized; }
void *OVR_Media_Surface_GetRenderFunc(void) { return (void *)OnRenderEvent; }
